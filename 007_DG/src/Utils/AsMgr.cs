using System;
using System.IO;
using System.Reflection;

namespace DG.Utils
{
    /// <summary>
    /// Assembly resolution for a program: an assembly asked for in another version than the one
    /// at hand is answered with the one already loaded, or the one in the program's folders.
    /// </summary>
    public class AsMgr
    {
        private AppDomain _domain;

        public void Hook(AppDomain domain)
        {
            _domain = domain;
            domain.AssemblyResolve += Resolve;
        }

        private Assembly Resolve(object sender, ResolveEventArgs args)
        {
            string sName = new AssemblyName(args.Name).Name;
            foreach (Assembly a in _domain.GetAssemblies())
            {
                if (a.GetName().Name == sName)
                    return a;
            }
            // The base folder and each private bin folder (RelativeSearchPath, ';'-separated).
            foreach (string sDir in (";" + _domain.RelativeSearchPath).Split(';'))
            {
                string sPath = Path.Combine(_domain.BaseDirectory, sDir, sName + ".dll");
                if (File.Exists(sPath))
                    return Assembly.LoadFrom(sPath);
            }
            return null;
        }
    }
}
