/*
 * Every attempt to load or supply a licence ends in a LicenseException, whose reason separates a
 * missing file (3) from an invalid one (1). The queries report no secondary feature and an empty
 * serial number. getFeature, loadLicense(Configuration) and displayLicenseMessage all go through
 * loadPrimaryLicense, so they always throw as well. disableLicensing only changes which reason a
 * later load reports.
 */
using java.io;
using net.sf.saxon;

namespace com.weldelia.config
{
    // Checks the licence for a configuration. The primary licence is looked for as weldelia-license.lic beside
    // the program; no licence is issued with this build, so a missing file is "not found" (reason 3) and
    // every key or file that is supplied is refused (reason 1).
    public class Verifier
    {
        private const string LicenseFileName = "weldelia-license.lic";
        /// <summary>
        /// Once disableLicensing has set this, loadLicense reports a missing file even when the
        /// file exists.
        /// </summary>
        private bool disabled;

        public virtual void supplyLicenseKey(BufferedReader reader)
        {
            throw new LicenseException("The license key supplied is not valid for this product", 1);
        }

        public virtual void loadLicense(string fileName)
        {
            if (this.disabled || !System.IO.File.Exists(fileName))
                throw new LicenseException("No license file found at " + fileName, 3);
            throw new LicenseException("The license file " + fileName + " is not valid for this product", 1);
        }

        public virtual void loadLicense(Configuration config)
        {
            this.loadPrimaryLicense(config);
        }

        public virtual void loadPrimaryLicense(Configuration config)
        {
            // The primary licence is looked for only in the application's base directory.
            this.loadLicense(System.IO.Path.Combine(System.AppContext.BaseDirectory, LicenseFileName));
        }

        public virtual bool isFeatureAllowedBySecondaryLicense(int localLicenseId, int feature)
        {
            return false;
        }

        public virtual string getFeature(string name, Configuration config)
        {
            // loadPrimaryLicense always throws, so this method never reaches its return.
            this.loadPrimaryLicense(config);
            return null;
        }

        public virtual string getSerialNumber()
        {
            return "";
        }

        public virtual void disableLicensing()
        {
            this.disabled = true;
        }

        public virtual int registerSecondaryLicense(string dmk)
        {
            throw new LicenseException("The embedded license is not valid for this product", 1);
        }

        public virtual void displayLicenseMessage(Configuration config)
        {
            this.loadPrimaryLicense(config);
        }
    }

    /// <summary>
    /// An unchecked exception that carries a numeric reason code, read back through getReason.
    /// </summary>
    public class LicenseException : java.lang.RuntimeException
    {
        private readonly int reason;

        public LicenseException(string message, int reason) : base(message)
        {
            this.reason = reason;
        }

        public virtual int getReason()
        {
            return this.reason;
        }
    }
}
