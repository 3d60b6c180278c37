using System;
using System.IO;

namespace Velvelin.Authentication.Data.Migrations.Common
{
    /// <summary>
    /// Values the initial migrations seed on every database: the fixed role ids and the
    /// administrator's placeholder avatar.
    /// </summary>
    public static class MigrationData
    {
        public static readonly Guid UserRoleId = new Guid("3c1d2a6e-5b7f-4e10-9a1c-0d7e6f1b2a01");
        public static readonly Guid AdminRoleId = new Guid("3c1d2a6e-5b7f-4e10-9a1c-0d7e6f1b2a02");
        public static readonly Guid SystemAdminRoleId = new Guid("3c1d2a6e-5b7f-4e10-9a1c-0d7e6f1b2a03");

        /// <summary>
        /// Reads the blank PNG embedded in this assembly.
        /// </summary>
        public static byte[] GetAdminAvatar()
        {
            using (var resource = typeof(MigrationData).Assembly.GetManifestResourceStream("AdminAvatar.png"))
            using (var memoryStream = new MemoryStream())
            {
                resource.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
