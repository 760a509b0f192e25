/*
 * Hooks an AsMgr object onto the current AppDomain when the application starts and checks again at
 * the start of every request. The remaining application and session events do nothing.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using DG.Utils;

namespace PublicAPI
{
	public class Global : System.Web.HttpApplication
	{
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the AsMgr once it is created. It is an instance field, so each Global instance
        /// that ASP.NET creates hooks once.
        /// </summary>
        private object _oAssemblyResolver = null;

		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{
            HookAssemblyResolver();
		}

        /// <summary>
        /// The null check limits creation to once per Global instance. The stored object is
        /// returned each time it is called.
        /// </summary>
        private object HookAssemblyResolver()
        {
            if (_oAssemblyResolver == null)
            {
                AsMgr o = new AsMgr();
                _oAssemblyResolver = o;
                o.Hook(AppDomain.CurrentDomain);
            }
            return _oAssemblyResolver;
        }

		protected void Session_Start(Object sender, EventArgs e)
		{

		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{
            // Application_Start runs on only one Global instance, so this call lets every other
            // pooled instance hook on its first request.
            HookAssemblyResolver();
		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}
			
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
