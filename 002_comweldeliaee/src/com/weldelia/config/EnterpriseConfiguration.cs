namespace com.weldelia.config
{
    public class EnterpriseConfiguration : ProfessionalConfiguration
    {
    }
}
