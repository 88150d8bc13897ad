/*
 * Holds the license state for seven products (key, validity, creation and expiry dates, machine
 * binding) and stores it as indented JSON in a License.dat file. ReadData loads that file and
 * returns a default instance when none exists or it cannot be read. SaveData writes the state back
 * to the same folder choice. The Validate*ProductKey methods run a key through SKGL.Validate with
 * a per-product secret phrase and copy its results into the matching properties, which
 * ProductValid combines with the computed expiry properties. When the local license does not
 * qualify, ProductValid falls back to the checkout entries of LoginUser, which is never written to
 * the file.
 */
using CyneTra.Core.License;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace CyneTra.Core.Info
{
    public class AppInfo
    {
        /// <summary>
        /// Secret phrases handed to SKGL.Validate; each Validate*ProductKey method sets the phrase
        /// of its own product before checking a key.
        /// </summary>
        private const string AssetSecretPhase = "ASSET_SECRET_PHASE_PLACEHOLDER";
        private const string AssetProSecretPhase = "ASSET_PRO_SECRET_PHASE_PLACEHOLDER";
        private const string WaterSecretPhase = "WATER_SECRET_PHASE_PLACEHOLDER";
        private const string WaterProSecretPhase = "WATER_PRO_SECRET_PHASE_PLACEHOLDER";
        private const string SewerSecretPhase = "SEWER_SECRET_PHASE_PLACEHOLDER";
        private const string Sewer2DSecretPhase = "SEWER_2D_SECRET_PHASE_PLACEHOLDER";
        private const string SurgeSecretPhase = "SURGE_SECRET_PHASE_PLACEHOLDER";

        private const string SewerProSecretPhase = "SEWER_PRO_SECRET_PHASE_PLACEHOLDER";
        private const string HCMSecretPhase = "HCM_SECRET_PHASE_PLACEHOLDER";

        /// <summary>
        /// Excluded from License.dat by JsonIgnore, so after ReadData it is null until a caller
        /// assigns it, and ProductValid then relies on the local license alone.
        /// </summary>
        [JsonIgnore]
        public User LoginUser { get; set; }
        /// <summary>
        /// A product is usable when its local license is valid, not expired and bound to this
        /// machine. Otherwise, for any product type (including types with no case below), the
        /// logged-in user's checkout entries are searched for an unexpired entry of that product.
        /// </summary>
        public bool ProductValid(ProductType nProductType)
        {
            switch(nProductType)
            {
                // Asset and Asset_Pro get the 7-day grace built into their IsExpired properties;
                // the other products expire as soon as a full day has passed.
                case ProductType.Asset:    if (AssetIsValid && !AssetIsExpired && AssetIsOnRightMachine) return true; break;
                case ProductType.Asset_Pro: if (AssetProIsValid && !AssetProIsExpired && AssetProIsOnRightMachine) return true; break;
                case ProductType.Water:    if (WaterIsValid && !WaterIsExpired && WaterIsOnRightMachine) return true; break;
                case ProductType.Water_Pro: if (WaterProIsValid && !WaterProIsExpired && WaterProIsOnRightMachine) return true; break;
                case ProductType.Sewer:    if (SewerIsValid && !SewerIsExpired && SewerIsOnRightMachine) return true; break;
                case ProductType.Sewer_2D: if (Sewer2DIsValid && !Sewer2DIsExpired && Sewer2DIsOnRightMachine) return true; break;
                case ProductType.Surge:    if (SurgeIsValid && !SurgeIsExpired && SurgeIsOnRightMachine) return true; break;
            }
            // Consulted only when there is at least one checkout entry; an entry counts while the
            // current local time is at or before its ExpirationDateTime.
            if(LoginUser != null && LoginUser.LicenseCheckOutDetails != null && LoginUser.LicenseCheckOutDetails.Count >= 1)
            {
                bool bCanUse = false;
                // Any exception during the search leaves bCanUse false, so a failure denies use.
                try
                {
                    bCanUse = LoginUser.LicenseCheckOutDetails.Any(p => p.ProductId == nProductType && DateTime.Now <= p.ExpirationDateTime);
                }
                catch (Exception)
                {

                }
                return bCanUse;
            }
            return false;
        }
        /// <summary>
        /// Clears the stored key and the machine binding, so ProductValid fails the local check and
        /// a no-argument Validate call returns false until a new key is supplied. Types without a
        /// branch change nothing. It returns true in every case, and the change stays in memory
        /// until SaveData runs.
        /// </summary>
        public bool DeactivateProduct(ProductType nProductType)
        {
            if      (nProductType == ProductType.Asset)   { AssetProductKey = "";    AssetIsValid = true; AssetIsOnRightMachine = false; }
            else if (nProductType == ProductType.Asset_Pro) { AssetProProductKey = ""; AssetProIsValid = true; AssetProIsOnRightMachine = false; }
            else if (nProductType == ProductType.Water)   { WaterProductKey = "";    WaterIsValid = true; WaterIsOnRightMachine = false; }
            else if (nProductType == ProductType.Water_Pro) { WaterProProductKey = ""; WaterProIsValid = true; WaterProIsOnRightMachine = false; }
            else if (nProductType == ProductType.Sewer)   { SewerProductKey = "";    SewerIsValid = true; SewerIsOnRightMachine = false; }
            else if (nProductType == ProductType.Sewer_2D){ Sewer2DProductKey = "";  Sewer2DIsValid = true; Sewer2DIsOnRightMachine = false; }
            else if (nProductType == ProductType.Surge)   { SurgeProductKey = "";    SurgeIsValid = true; SurgeIsOnRightMachine = false; }
            return true;
        }

        /// <summary>
        /// Default set by the constructor; a value present in License.dat replaces it when ReadData
        /// deserializes.
        /// </summary>
        public string AppHome { get; set; }

        /// <summary>
        /// Keys last accepted by the Validate methods; they are stored so that calling those
        /// methods with no argument rechecks them.
        /// </summary>
        public string AssetProductKey { get; set; }
        public string AssetProProductKey { get; set; }
        public string WaterProductKey { get; set; }
        public string WaterProProductKey { get; set; }
        public string SewerProductKey { get; set; }
        public string Sewer2DProductKey { get; set; }
        public string SurgeProductKey { get; set; }

        /// <summary>
        /// Private, so Newtonsoft.Json leaves it out of License.dat by default.
        /// </summary>
        private string MachineCode { get; set; }

        /// <summary>
        /// For every product, IsValid, the two dates and IsOnRightMachine are filled in from the
        /// validator, while IsExpired and DayLeft are recomputed from ExpireDate and the current
        /// local time on each read.
        /// </summary>
        public bool AssetIsValid { get; set; }
        /// <summary>
        /// Asset gets a grace period: it counts as expired only once TimeSpan.Days plus 7 is
        /// negative. Days truncates toward zero, so an ExpireDate 7 days 23 hours in the past gives
        /// -7 + 7 = 0 and is not expired, while 8 days past gives -1 and is expired. Any exception
        /// also counts as expired.
        /// </summary>
        public bool AssetIsExpired
        {
            get
            {
                try
                {
                    var sublict = AssetExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days + 7;
                    if (dateDiff < 0) return true;
                }
                catch { return true; }

                return false;
            }
        }

        /// <summary>
        /// Never validated, ExpireDate stays at the DateTime default, far in the past, so IsExpired
        /// reads true.
        /// </summary>
        public DateTime AssetCreationDate { get; set; }

        public DateTime AssetExpireDate { get; set; }

        /// <summary>
        /// Whole days until expiry, truncated toward zero. Unlike the other DayLeft properties it
        /// is not clamped, so 2 days 20 hours past the date gives -2.
        /// </summary>
        public int AssetDayLeft
        {
            get
            {
                try
                {
                    var sublict = AssetExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    return dateDiff;
                }
                catch { return 0; }
            }
        }

        /// <summary>
        /// Set from the validator; ProductValid requires it and DeactivateProduct clears it.
        /// </summary>
        public bool AssetIsOnRightMachine { get; set; }

        public bool AssetProIsValid { get; set; }
        /// <summary>
        /// Same 7-day grace rule as AssetIsExpired.
        /// </summary>
        public bool AssetProIsExpired
        {
            get
            {
                try
                {
                    var sublict = AssetProExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days + 7;
                    if (dateDiff < 0) return true;
                }
                catch { return true; }

                return false;
            }
        }

        public DateTime AssetProCreationDate { get; set; }

        public DateTime AssetProExpireDate { get; set; }

        /// <summary>
        /// Whole days left, truncated toward zero and clamped at 0: 3 days 5 hours left gives 3,
        /// and any past date gives 0.
        /// </summary>
        public int AssetProDayLeft
        {
            get
            {
                try
                {
                    var sublict = AssetProExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) dateDiff = 0;
                    return dateDiff;
                }
                catch { return 0; }
            }
        }

        public bool AssetProIsOnRightMachine { get; set; }

        public bool WaterIsValid { get; set; }
        /// <summary>
        /// No grace: because Days truncates toward zero, a date 20 hours past gives 0 and is not
        /// yet expired, while 1 day 2 hours past gives -1 and is expired.
        /// </summary>
        public bool WaterIsExpired
        {
            get
            {
                try
                {
                    var sublict = WaterExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) return true;
                }
                catch { return true; }

                return false;
            }
        }

        public DateTime WaterCreationDate { get; set; }

        public DateTime WaterExpireDate { get; set; }

        /// <summary>
        /// Same clamped count as AssetProDayLeft.
        /// </summary>
        public int WaterDayLeft
        {
            get
            {
                try
                {
                    var sublict = WaterExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) dateDiff = 0;
                    return dateDiff;
                }
                catch { return 0; }
            }
        }

        public bool WaterIsOnRightMachine { get; set; }

        public bool WaterProIsValid { get; set; }
        /// <summary>
        /// Same no-grace rule as WaterIsExpired.
        /// </summary>
        public bool WaterProIsExpired
        {
            get
            {
                try
                {
                    var sublict = WaterProExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) return true;
                }
                catch { return true; }

                return false;
            }
        }

        public DateTime WaterProCreationDate { get; set; }

        public DateTime WaterProExpireDate { get; set; }

        public int WaterProDayLeft
        {
            get
            {
                try
                {
                    var sublict = WaterProExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) dateDiff = 0;
                    return dateDiff;
                }
                catch { return 0; }
            }
        }

        public bool WaterProIsOnRightMachine { get; set; }

        public bool SewerIsValid { get; set; }
        /// <summary>
        /// Same no-grace rule as WaterIsExpired.
        /// </summary>
        public bool SewerIsExpired
        {
            get
            {
                try
                {
                    var sublict = SewerExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) return true;
                }
                catch { return true; }

                return false;
            }
        }

        public DateTime SewerCreationDate { get; set; }

        public DateTime SewerExpireDate { get; set; }

        public int SewerDayLeft
        {
            get
            {
                try
                {
                    var sublict = SewerExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) dateDiff = 0;
                    return dateDiff;
                }
                catch { return 0; }
            }
        }

        public bool SewerIsOnRightMachine { get; set; }

        public bool Sewer2DIsValid { get; set; }
        /// <summary>
        /// Same no-grace rule as WaterIsExpired.
        /// </summary>
        public bool Sewer2DIsExpired
        {
            get
            {
                try
                {
                    var sublict = Sewer2DExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) return true;
                }
                catch { return true; }

                return false;
            }
        }

        public DateTime Sewer2DCreationDate { get; set; }

        public DateTime Sewer2DExpireDate { get; set; }

        public int Sewer2DDayLeft
        {
            get
            {
                try
                {
                    var sublict = Sewer2DExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) dateDiff = 0;
                    return dateDiff;
                }
                catch { return 0; }
            }
        }

        public bool Sewer2DIsOnRightMachine { get; set; }

        public bool SurgeIsValid { get; set; }
        /// <summary>
        /// Same no-grace rule as WaterIsExpired.
        /// </summary>
        public bool SurgeIsExpired
        {
            get
            {
                try
                {
                    var sublict = SurgeExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) return true;
                }
                catch { return true; }

                return false;
            }
        }

        public DateTime SurgeCreationDate { get; set; }

        public DateTime SurgeExpireDate { get; set; }

        public int SurgeDayLeft
        {
            get
            {
                try
                {
                    var sublict = SurgeExpireDate - DateTime.Now;
                    int dateDiff = sublict.Days;
                    if (dateDiff < 0) dateDiff = 0;
                    return dateDiff;
                }
                catch { return 0; }
            }
        }

        public bool SurgeIsOnRightMachine { get; set; }

        /// <summary>
        /// Newtonsoft.Json also runs this constructor when reading License.dat, so AppHome keeps
        /// this value if the file lacks it.
        /// </summary>
        public AppInfo()
        {
            AppHome = @"C:\Program Files\AquaTwin";
        }

        /// <summary>
        /// Looks first in the all-users application data folder and then in the current user's.
        /// Returns a fresh default instance when neither file exists, or when reading or parsing
        /// throws.
        /// </summary>
        public static AppInfo ReadData()
        {
            string sProductKeyBoxPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AquaTwin\License.dat";
            if (!System.IO.File.Exists(sProductKeyBoxPath))
            {
                sProductKeyBoxPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\AquaTwin\License.dat";
            }
            if (!System.IO.File.Exists(sProductKeyBoxPath))
            {
                return new AppInfo();
            }

            string sData;
            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(sProductKeyBoxPath))
                {
                    sData = sr.ReadToEnd();
                    // Flags and dates come back exactly as last saved; the keys are not rechecked
                    // here.
                    return JsonConvert.DeserializeObject<AppInfo>(sData);
                }
            }
            catch { return new AppInfo(); }

        }

        /// <summary>
        /// Writes to the all-users folder only when a License.dat already exists there, otherwise
        /// to the current user's folder, creating the directory if needed. Returns false on any
        /// exception from serializing or writing.
        /// </summary>
        public bool SaveData()
        {
            try
            {
                string sProductKeyBoxPath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\AquaTwin";
                if (!System.IO.File.Exists(sProductKeyBoxPath + @"\License.dat"))
                {
                    sProductKeyBoxPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\AquaTwin";
                }
                if (!System.IO.Directory.Exists(sProductKeyBoxPath))
                {
                    System.IO.Directory.CreateDirectory(sProductKeyBoxPath);
                }

                // Public get-only properties such as the IsExpired and DayLeft values are written
                // too, but ReadData ignores them because they have no setter.
                string s = JsonConvert.SerializeObject(this, Formatting.Indented);
                System.IO.File.WriteAllText(sProductKeyBoxPath + @"\License.dat", s);
            }
            catch { return false; }

            return true;
        }

        /// <summary>
        /// With no argument, rechecks the stored AssetProductKey and writes the result to
        /// AssetIsValid even when it fails. With an argument, tests that key and changes nothing
        /// unless it passes, in which case it replaces the stored key. On success the creation
        /// date, expiry date and machine binding are copied from the validator.
        /// </summary>
        public bool ValidateAssetProductKey(string sProductKey="")
        {
            // Nothing to check: there is no argument and no stored key.
            if (string.IsNullOrEmpty(sProductKey) && string.IsNullOrEmpty(AssetProductKey))
                return false;

            SKGL.Validate Validator = new SKGL.Validate();
            // The other Validate methods follow this same flow and differ only in the phrase and
            // the properties they update.
            Validator.secretPhase = AppInfo.AssetSecretPhase;
            if (string.IsNullOrEmpty(sProductKey))
            {
                Validator.Key = AssetProductKey;
                AssetIsValid = Validator.IsValid;
            }
            else
                Validator.Key = sProductKey;

            // A rejected argument key leaves the stored key, flags and dates untouched.
            if (Validator.IsValid != true)
                return false;

            if (!string.IsNullOrEmpty(sProductKey))     AssetProductKey = sProductKey;

            AssetIsValid = true;
            // Dates and binding change only on success, so a failed recheck leaves their old
            // values in place while AssetIsValid is false.
            AssetCreationDate = Validator.CreationDate;
            AssetExpireDate = Validator.ExpireDate;
            AssetIsOnRightMachine = Validator.IsOnRightMachine;

            return true;
        }

        /// <summary>
        /// Same flow as ValidateAssetProductKey, using the Asset_Pro phrase and properties.
        /// </summary>
        public bool ValidateAssetProProductKey(string sProductKey = "")
        {
            if (string.IsNullOrEmpty(sProductKey) && string.IsNullOrEmpty(AssetProProductKey))
                return false;

            SKGL.Validate Validator = new SKGL.Validate();
            Validator.secretPhase = AppInfo.AssetProSecretPhase;
            if (string.IsNullOrEmpty(sProductKey))
            {
                Validator.Key = AssetProProductKey;
                AssetProIsValid = Validator.IsValid;
            }
            else
                Validator.Key = sProductKey;

            if (Validator.IsValid != true)
                return false;

            if (!string.IsNullOrEmpty(sProductKey)) AssetProProductKey = sProductKey;

            AssetProIsValid = true;
            AssetProCreationDate = Validator.CreationDate;
            AssetProExpireDate = Validator.ExpireDate;
            AssetProIsOnRightMachine = Validator.IsOnRightMachine;

            return true;
        }

        /// <summary>
        /// Same flow as ValidateAssetProductKey, using the Water phrase and properties.
        /// </summary>
        public bool ValidateWaterProductKey(string sProductKey = "")
        {
            if (string.IsNullOrEmpty(sProductKey) && string.IsNullOrEmpty(WaterProductKey))
                return false;

            SKGL.Validate Validator = new SKGL.Validate();
            Validator.secretPhase = AppInfo.WaterSecretPhase;
            if (string.IsNullOrEmpty(sProductKey))
            {
                Validator.Key = WaterProductKey;
                WaterIsValid = Validator.IsValid;
            }
            else
                Validator.Key = sProductKey;

            if (Validator.IsValid != true)
                return false;

            if (!string.IsNullOrEmpty(sProductKey)) WaterProductKey = sProductKey;

            WaterIsValid = true;
            WaterCreationDate = Validator.CreationDate;
            WaterExpireDate = Validator.ExpireDate;
            WaterIsOnRightMachine = Validator.IsOnRightMachine;

            return true;
        }
        /// <summary>
        /// Same flow as ValidateAssetProductKey, using the Water_Pro phrase and properties.
        /// </summary>
        public bool ValidateWaterProProductKey(string sProductKey = "")
        {
            if (string.IsNullOrEmpty(sProductKey) && string.IsNullOrEmpty(WaterProProductKey))
                return false;

            SKGL.Validate Validator = new SKGL.Validate();
            Validator.secretPhase = AppInfo.WaterProSecretPhase;
            if (string.IsNullOrEmpty(sProductKey))
            {
                Validator.Key = WaterProProductKey;
                WaterProIsValid = Validator.IsValid;
            }
            else
                Validator.Key = sProductKey;

            if (Validator.IsValid != true)
                return false;

            if (!string.IsNullOrEmpty(sProductKey)) WaterProProductKey = sProductKey;

            WaterProIsValid = true;
            WaterProCreationDate = Validator.CreationDate;
            WaterProExpireDate = Validator.ExpireDate;
            WaterProIsOnRightMachine = Validator.IsOnRightMachine;

            return true;
        }

        /// <summary>
        /// Same flow as ValidateAssetProductKey, using the Sewer phrase and properties.
        /// </summary>
        public bool ValidateSewerProductKey(string sProductKey = "")
        {
            if (string.IsNullOrEmpty(sProductKey) && string.IsNullOrEmpty(SewerProductKey))
                return false;

            SKGL.Validate Validator = new SKGL.Validate();
            Validator.secretPhase = AppInfo.SewerSecretPhase;
            if (string.IsNullOrEmpty(sProductKey))
            {
                Validator.Key = SewerProductKey;
                SewerIsValid = Validator.IsValid;
            }
            else
                Validator.Key = sProductKey;

            if (Validator.IsValid != true)
                return false;

            if (!string.IsNullOrEmpty(sProductKey)) SewerProductKey = sProductKey;

            SewerIsValid = true;
            SewerCreationDate = Validator.CreationDate;
            SewerExpireDate = Validator.ExpireDate;
            SewerIsOnRightMachine = Validator.IsOnRightMachine;

            return true;
        }

        /// <summary>
        /// Same flow as ValidateAssetProductKey, using the Sewer_2D phrase and properties.
        /// </summary>
        public bool ValidateSewer2DProductKeyEx(string sProductKey = "")
        {
            if (string.IsNullOrEmpty(sProductKey) && string.IsNullOrEmpty(Sewer2DProductKey))
                return false;

            SKGL.Validate Validator = new SKGL.Validate();
            Validator.secretPhase = AppInfo.Sewer2DSecretPhase;
            if (string.IsNullOrEmpty(sProductKey))
            {
                Validator.Key = Sewer2DProductKey;
                Sewer2DIsValid = Validator.IsValid;
            }
            else
                Validator.Key = sProductKey;

            if (Validator.IsValid != true)
                return false;

            if (!string.IsNullOrEmpty(sProductKey)) Sewer2DProductKey = sProductKey;

            Sewer2DIsValid = true;
            Sewer2DCreationDate = Validator.CreationDate;
            Sewer2DExpireDate = Validator.ExpireDate;
            Sewer2DIsOnRightMachine = Validator.IsOnRightMachine;

            return true;
        }

        /// <summary>
        /// Same flow as ValidateAssetProductKey, using the Surge phrase and properties.
        /// </summary>
        public bool ValidateSurgeProductKeyEx(string sProductKey = "")
        {
            if (string.IsNullOrEmpty(sProductKey) && string.IsNullOrEmpty(SurgeProductKey))
                return false;

            SKGL.Validate Validator = new SKGL.Validate();
            Validator.secretPhase = AppInfo.SurgeSecretPhase;
            if (string.IsNullOrEmpty(sProductKey))
            {
                Validator.Key = SurgeProductKey;
                SurgeIsValid = Validator.IsValid;
            }
            else
                Validator.Key = sProductKey;

            if (Validator.IsValid != true)
                return false;

            if (!string.IsNullOrEmpty(sProductKey)) SurgeProductKey = sProductKey;

            SurgeIsValid = true;
            SurgeCreationDate = Validator.CreationDate;
            SurgeExpireDate = Validator.ExpireDate;
            SurgeIsOnRightMachine = Validator.IsOnRightMachine;

            return true;
        }

        /// <summary>
        /// Accepts any key, including none, without checking it or changing any state.
        /// </summary>
        public static bool ValidateFaultViewProductKey(string sProductKey = "")
        {
            return true;
        }
    }
}
