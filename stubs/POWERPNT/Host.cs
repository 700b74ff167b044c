// Stand-in for PowerPoint's process and its VSTO runtime: `POWERPNT.exe ADDIN.dll [FILE.pptx ...]`
// loads the add-in, opens each FILE, then reads what a PowerPoint user does, one line each on
// standard input: open FILE, new, protected FILE, saveas FILE NEWFILE, close FILE, quit.
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace POWERPNT
{
    public static class Host
    {
        public static int Main(string[] args)
        {
            Application app = new Application();
            AddInBase addIn = Load(args[0], app);
            foreach (string file in args.Skip(1))
            {
                Do(app, "open " + file);
            }
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                Do(app, line);
            }
            addIn.Stop();
            Console.WriteLine("PowerPoint closed");
            return 0;
        }

        /// <summary>
        /// Creates the add-in's class marked [StartupObject(0)] and starts it, as the VSTO runtime does.
        /// </summary>
        public static AddInBase Load(string addInPath, Application app)
        {
            Type type = Assembly.LoadFrom(addInPath).GetTypes().First(t => t.IsDefined(typeof(StartupObjectAttribute), false));
            ServiceContainer services = new ServiceContainer();
            services.AddService(typeof(Application), app);
            AddInBase addIn = (AddInBase)Activator.CreateInstance(type, new Factory(), services);
            addIn.Start();
            Console.WriteLine("Add-in {0} loaded", type.FullName);
            return addIn;
        }

        /// <summary>
        /// Does one user action; a wrong line prints an error and changes nothing.
        /// </summary>
        public static void Do(Application app, string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "open":
                        app.Presentations.Open(rest);
                        break;
                    case "new":
                        app.Presentations.Add();
                        break;
                    case "protected":
                        app.OpenProtected(rest);
                        break;
                    case "saveas":
                        string[] names = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        Find(app, names[0]).SaveAs(names[1]);
                        break;
                    case "close":
                        Find(app, rest).Close();
                        break;
                    default:
                        throw new ArgumentException("unknown action: " + line);
                }
                Console.WriteLine("Done: {0}", line);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: {0}: {1}", line, ex.Message);
            }
        }

        private static Presentation Find(Application app, string name)
        {
            Presentation pres = app.Presentations.Cast<Presentation>().FirstOrDefault(p => p.FullName == name || p.FullName == Path.GetFullPath(name));
            if (pres == null)
            {
                throw new FileNotFoundException("not open", name);
            }
            return pres;
        }
    }
}
