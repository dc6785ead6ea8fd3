// The host's part: start the configuration by class name and report its licence state.
using com.weldelia.config;
using net.sf.saxon;

var config = (ProfessionalConfiguration)ProfessionalConfiguration.makeProfessionalConfiguration(null, null);
System.Console.WriteLine("Edition: " + config.getEditionCode());
System.Console.WriteLine("Licensed: " + config.isLicensedFeature(8) + (config.isLicenseNotFound() ? " (no license file found)" : ""));
