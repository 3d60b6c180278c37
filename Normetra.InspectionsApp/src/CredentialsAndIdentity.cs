/*
 * Pairs login credentials with an identity so both can be stored or passed as one object.
 */
namespace Normetra.InspectionsApp
{
    using Normetra.InspectionsApp.Endpoints;
    using Velvelin.Authentication;

    public class CredentialsAndIdentity
    {
        public Credentials Credentials { get; set; }

        public Identity Identity { get; set; }
    }
}
