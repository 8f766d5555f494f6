/*
 * Loads a user's feature rows by user ID into a new UserRoles; a user with no rows gets an empty
 * Features list.
 */
using Jalsano.TDS.BusinessObjects;

namespace Jalsano.TDS.BusinessLayer.Facade
{
    public class UserRolesFacade
    {
        public UserRoles GetLicences(int userID)
        {
            UserRoles userRoles = new UserRoles();
            userRoles.Features = DataAccess.GetList<UserFeature>("SELECT FeatureName, IsAssigned FROM userfeature WHERE UserID = @p0", userID);
            return userRoles;
        }
    }
}
