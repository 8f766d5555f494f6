/*
 * Holds the licence as a map from financial year to a set of granted Access flags. Indexing
 * Features by year gives that year's LicenseFeature, and the AccessControls indexer reads or sets
 * one flag.
 */
using System.Collections.Generic;

namespace Jalsano.WebLicense
{
    public enum Access
    {
        EnableImportExport,
        DoCorrection,
        DoEReturn,
        EnableForm24,
        EnableForm26,
        EnableForm27,
        EnableForm27E,
        EnableBankUpload,
        EnableCheckerMaker
    }

    /// <summary>
    /// The features that the licence grants for each financial year. A new licence grants nothing.
    /// </summary>
    public class License
    {
        public LicenseFeatures Features = new LicenseFeatures();
    }

    public class LicenseFeatures
    {
        private Dictionary<int, LicenseFeature> _years = new Dictionary<int, LicenseFeature>();

        public LicenseFeature this[int financialYear]
        {
            get
            {
                // An unseen year is created on read, so a lookup never throws and an unlicensed
                // year answers false for every flag; this means reads also add entries.
                if (!_years.ContainsKey(financialYear))
                {
                    _years[financialYear] = new LicenseFeature();
                }
                return _years[financialYear];
            }
        }
    }

    public class LicenseFeature
    {
        public AccessControlList AccessControls = new AccessControlList();
    }

    public class AccessControlList
    {
        private HashSet<Access> _granted = new HashSet<Access>();

        public bool this[Access access]
        {
            get { return _granted.Contains(access); }
            set
            {
                // Setting true twice keeps one entry, and setting false on an absent flag changes
                // nothing, because HashSet Add and Remove allow both.
                if (value) _granted.Add(access);
                else _granted.Remove(access);
            }
        }
    }
}
