namespace LdAddon
{
    /// <summary>The add-on helpers that the host hands to some reports beside Ldcommon's.</summary>
    public class ldclasslibrary
    {
    }
}
