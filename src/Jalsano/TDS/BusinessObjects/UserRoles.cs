/*
 * UserRolesFacade fills Features with one FeatureName and IsAssigned pair per userfeature row; a
 * feature absent from the table has no entry.
 */
using System.Collections.Generic;

namespace Jalsano.TDS.BusinessObjects
{
    public enum Feature
    {
        ClientDataExport
    }

    /// <summary>
    /// The features assigned to a user.
    /// </summary>
    public class UserRoles
    {
        public List<UserFeature> Features { get; set; }
    }

    public class UserFeature
    {
        public string FeatureName { get; set; }
        public bool IsAssigned { get; set; }
    }
}
