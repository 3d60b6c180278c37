// Stand-in for the Normetra API server, which can't be had here: an ASP.NET Core minimal API with
// the routes the inspections app calls. Users (with Velvelin password hashes) and customers come
// from users.json and customers.json beside it; uploaded report packages are stored as they came.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Normetra.InspectionsApp.Data;
using Velvelin.Authentication;
using Velvelin.Authentication.Results;

namespace NormetraApiStandIn
{
    public class StandInUser
    {
        public Guid Id { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public bool IsEnabled { get; set; }
        public string PasswordHash { get; set; }
    }

    public static class NormetraApi
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// Takes the usual ASP.NET Core arguments (--urls) and --UploadFolder, where uploaded
        /// packages go (default: uploads beside the stand-in).
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var users = JsonSerializer.Deserialize<List<StandInUser>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));
            var customers = JsonSerializer.Deserialize<CustomerList>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "customers.json")));
            var uploadFolder = app.Configuration["UploadFolder"] ?? Path.Combine(AppContext.BaseDirectory, "uploads");

            app.MapGet("/api/account/ValidateUser/", (HttpRequest request) =>
            {
                var (status, user) = Check(request, users);
                var identity = status == SignInStatus.Success ? new Identity { Id = user.Id, Email = user.Email, DisplayName = user.DisplayName, IsEnabled = true } : null;
                return Results.Json(new SignInResult { Status = status, Identity = identity });
            });

            app.MapGet("/api/customer/LastUpdated/", (HttpRequest request) =>
                Check(request, users).Status == SignInStatus.Success ? Results.Json(customers.LastUpdatedUtc) : Results.Unauthorized());

            app.MapGet("/api/customer/Get/", (HttpRequest request) =>
                Check(request, users).Status == SignInStatus.Success ? Results.Json(customers.Customers) : Results.Unauthorized());

            app.MapPost("/api/report/Upload/", async (HttpRequest request) =>
            {
                var status = Check(request, users).Status;
                if (status != SignInStatus.Success)
                    return Results.Json(status == SignInStatus.AccountDisabled ? WithPermission<ReportSignature>.AccountDisabled() : WithPermission<ReportSignature>.Denied());

                var body = await new StreamReader(request.Body).ReadToEndAsync();
                var package = JsonDocument.Parse(body).RootElement;
                var report = package.GetProperty("Report");
                var signature = new ReportSignature
                {
                    Id = report.GetProperty("Id").GetGuid(),
                    Name = report.GetProperty("ReportPdf").GetProperty("FileName").GetString(),
                    OrderNumber = report.GetProperty("OrderNumber").GetString(),
                    AttachmentCount = package.GetProperty("Attachments").GetArrayLength()
                };
                Directory.CreateDirectory(uploadFolder);
                File.WriteAllText(Path.Combine(uploadFolder, signature.Id + ".json"), body);
                return Results.Json(WithPermission<ReportSignature>.Allowed(signature));
            });

            return app;
        }

        /// <summary>
        /// Reads the basic authentication header; as in Velvelin, a disabled account is told only
        /// once its password matches.
        /// </summary>
        private static (SignInStatus Status, StandInUser User) Check(HttpRequest request, List<StandInUser> users)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Basic "))
                return (SignInStatus.Failed, null);

            var userNameAndPassword = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring("Basic ".Length))).Split(':', 2);
            var user = users.FirstOrDefault(u => string.Equals(u.Email, userNameAndPassword[0], StringComparison.OrdinalIgnoreCase));
            if (user == null || userNameAndPassword.Length < 2 || !new StandardCryptoHashFunction().ValidatePasswordHash(userNameAndPassword[1], user.PasswordHash))
                return (SignInStatus.Failed, null);

            return (user.IsEnabled ? SignInStatus.Success : SignInStatus.AccountDisabled, user);
        }
    }
}
