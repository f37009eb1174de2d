using System;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.Windows.Resources;

namespace MiviZo
{
    public class App : Application
	{
        /// <summary>
        /// Loads assemblies that are not found next to the exe from the embedded resources.
        /// </summary>
        static App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += delegate (object s, ResolveEventArgs args)
            {
                string[] resources = new string[] { "Microsoft.Windows.Shell" };
                var _name = resources.FirstOrDefault(name => args.Name.IndexOf(name) != -1);
                if (_name != null)
                {
                    return LoadResourceAssembly(_name);
                }
                return null;
            };
        }

        static Assembly LoadResourceAssembly(string name)
        {
            string _resource = $"MiviZo.{name}.dll";
            byte[] data = null;
			
            using (var _stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(_resource))
            {
                if (_stream == null)
                {
                    return null;
                }
                // Copy stream to buffer
                data = new byte[_stream.Length];
                _stream.Read(data, 0, (int)_stream.Length);
                return Assembly.Load(data);
            }
        }


		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			this.StartupUri = new System.Uri("View/MainWindow.xaml", System.UriKind.Relative);
		}

		/// <summary>
		/// Application Entry Point.
		/// </summary>
		[System.STAThreadAttribute()]
		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public static void Main()
		{
			var splash = new SplashScreen("images/splash_screen.png");
			splash.Show(true);
			MiviZo.App app = new MiviZo.App();
			app.InitializeComponent();
			app.Run();
		}
	}
}
