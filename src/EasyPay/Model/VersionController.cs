namespace EasyPay.Model
{
    /// <summary>The app versions that the login answers (install and update), as the phone app reads them.</summary>
    public class VersionController
    {
        public VersionMatch vm_install;
        public VersionMatch vm_update;
    }

    public class VersionMatch
    {
    }
}
