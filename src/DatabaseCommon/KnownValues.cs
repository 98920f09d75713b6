using System;

namespace TELRAVIK.VLM.DatabaseCommon
{
    /// <summary>
    /// Fixed ids of the KnownValue and FileDatastore rows every primary database holds.
    /// </summary>
    public static class KnownValues
    {
        public static readonly Guid CurrentContractPeriod = new Guid("80bda998-9cb7-4eca-9af2-2ede00e94d7f");
        public static readonly Guid CurrentArchiveDatabase = new Guid("763b220b-c78c-4525-b83d-08eeced199c8");
        public static readonly Guid MainConfig = new Guid("dfd8133d-9ce5-4e2c-90b3-b01989d49da5");
        public static readonly Guid VendorDaemonConfig = new Guid("93b2df12-a049-4a87-9825-2a709e33897b");
        public static readonly Guid CurrentLicenseFile = new Guid("27f6725e-0ca1-41a1-bd2d-84da91b25fb3");
    }
}
