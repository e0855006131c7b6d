using System.Reflection;

namespace zipVerifier
{
    public class AssemblyInfo
    {
        public string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
    }
}
