// Stand-in for VSTO's Outlook add-in base class (Microsoft.Office.Tools.Outlook): the host hands
// in its Application, asks for the ribbon and raises Startup when it loads the add-in, and raises
// Shutdown when it unloads it.
using System;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Outlook
{
    public abstract class OutlookAddInBase
    {
        public event EventHandler Startup;

        public event EventHandler Shutdown;

        /// <summary>The Application that the host handed in.</summary>
        protected Microsoft.Office.Interop.Outlook.Application HostApplication { get; private set; }

        protected virtual void Initialize()
        {
        }

        protected virtual IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return null;
        }

        /// <summary>Loads the add-in as Office does and gives its ribbon.</summary>
        public IRibbonExtensibility Load(Microsoft.Office.Interop.Outlook.Application application)
        {
            HostApplication = application;
            Initialize();
            IRibbonExtensibility ribbon = CreateRibbonExtensibilityObject();
            Startup?.Invoke(this, EventArgs.Empty);
            return ribbon;
        }

        public void Unload()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }
    }
}
