// Stands in for the cloud service's sign-in, user and organisation endpoints: email check, sign-in
// by password, the signed-in user, and SSO links to the portal.
using System;
using System.Linq;
using IO.Swagger.Model;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        void _MapUsers()
        {
            // Is there an account for this email? (no key needed)
            _Map("GET", "/users/email/{email}", call =>
            {
                var email = call.Route("email") ?? "";
                bool known = Data.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
                return Json(new EmailAvailabilityReturn
                {
                    Status = known ? EmailAvailabilityReturn.StatusEnum.Unavailable : EmailAvailabilityReturn.StatusEnum.Available
                });
            });

            // Sign-in: email and password give the user's key.
            _Map("POST", "/authenticate", call =>
            {
                var request = call.Body<AuthenticateRequest>();
                if (string.IsNullOrEmpty(request.Email) || string.IsNullOrEmpty(request.Password))
                    throw Fail(400, "Email and password are required");
                var user = Data.Users.FirstOrDefault(u => string.Equals(u.Email, request.Email, StringComparison.OrdinalIgnoreCase));
                if (user == null || user.Password != request.Password)
                    throw Fail(401, "Invalid email or password");
                return Json(new AuthenticateResponse { ApiKey = user.ApiKey, ApiKeyExpiration = user.ApiKeyLifetime });
            });

            _Map("GET", "/user", call =>
            {
                var user = call.User();
                var answer = new CommonUserReturn { AccountId = user.AccountId, Email = user.Email };
                var organization = Data.Organizations.FirstOrDefault(o => o.Id == user.OrganizationId);
                if (organization != null)
                {
                    answer.ParentOrganization = new CommonUserReturnParentOrganization
                    {
                        Id = organization.Id,
                        SsoUrl = string.IsNullOrEmpty(organization.SsoPath) ? null : _Portal(call) + organization.SsoPath,
                        EnabledPluginTypes = organization.Plugins
                    };
                }
                return Json(answer);
            });

            _Map("GET", "/organizations/{organizationId}", call =>
            {
                var user = call.User();
                var organization = _Organization(user, call.Route("organizationId"));
                return Json(new OrganizationResponse());
            });

            // A single sign-on link to the portal for the user's account.
            _Map("GET", "/organizations/{organizationId}/ssoredirect", call =>
            {
                var user = call.User();
                var organization = _Organization(user, call.Route("organizationId"));
                var accountId = call.Query("accountId");
                var action = call.Query("action") ?? "";
                if (accountId != user.AccountId)
                    throw Fail(403, "Insufficient permissions");
                if (string.IsNullOrEmpty(organization.SsoPath))
                    throw Fail(404, "The organisation offers no single sign-on");
                string url = _Portal(call) + organization.SsoPath
                    + "?token=" + Data.NewKey("sso")
                    + "&accountId=" + Uri.EscapeDataString(accountId)
                    + "&action=" + Uri.EscapeDataString(action);
                Data.SsoRedirects.Add(new SsoRecord { OrganizationId = organization.Id, AccountId = accountId, Action = action, Url = url });
                return Json(new InlineResponse2002 { Url = url });
            });
        }

        /// <summary>
        /// The user's own organisation; another one is refused.
        /// </summary>
        OrganizationRecord _Organization(UserRecord user, string organizationId)
        {
            var organization = Data.Organizations.FirstOrDefault(o => o.Id == organizationId);
            if (organization == null)
                throw Fail(404, "No such organisation");
            if (organization.Id != user.OrganizationId)
                throw Fail(403, "Insufficient permissions");
            return organization;
        }
    }
}
