namespace LdAddon
{
    /// <summary>The add-on helpers the host hands to some reports (getslipbook is written with the export reports).</summary>
    public class ldclasslibrary
    {
    }
}
