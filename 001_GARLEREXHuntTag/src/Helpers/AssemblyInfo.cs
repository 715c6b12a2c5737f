using System.Reflection;

namespace GARLEREX.HuntTag.Helpers
{
    /// <summary>
    /// The descriptive attributes of an assembly, empty where the assembly does not carry one.
    /// </summary>
    public class AssemblyInfo
    {
        public AssemblyInfo(Assembly assembly)
        {
            Company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;
            Product = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? string.Empty;
            Trademark = assembly.GetCustomAttribute<AssemblyTrademarkAttribute>()?.Trademark ?? string.Empty;
            AssemblyVersion = assembly.GetName().Version?.ToString() ?? string.Empty;
        }

        public string Company { get; }
        public string Copyright { get; }
        public string Product { get; }
        public string Trademark { get; }
        public string AssemblyVersion { get; }
    }
}
