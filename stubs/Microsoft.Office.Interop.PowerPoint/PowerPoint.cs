// Stand-in for Microsoft.Office.Interop.PowerPoint and Microsoft.Office.Core (the Office primary interop assemblies,
// which come with an Office install and no registry serves): the members that ClmPlayerPPT calls. PowerPoint is a
// host program that this build neither has nor starts: creating the Application fails as the interop assembly's does
// on a machine without PowerPoint (COMException, class not registered), so the player reports that PowerPoint cannot
// be started. The other types only carry the shapes the caller uses.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1,
        msoTriStateMixed = -2,
        msoTriStateToggle = -3
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    using Microsoft.Office.Core;

    public enum PpWindowState
    {
        ppWindowNormal = 1,
        ppWindowMinimized = 2,
        ppWindowMaximized = 3
    }

    public class Application
    {
        /// <summary>REGDB_E_CLASSNOTREG: the PowerPoint.Application class is not registered here.</summary>
        private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public Application()
        {
            throw new COMException("Retrieving the COM class factory for PowerPoint.Application failed: class not registered (PowerPoint is not installed).", REGDB_E_CLASSNOTREG);
        }

        public Presentations Presentations { get; }

        public void Activate()
        {
        }
    }

    public interface Presentations
    {
        Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue);
    }

    public interface Presentation
    {
        DocumentWindows Windows { get; }
    }

    public interface DocumentWindows
    {
        DocumentWindow this[int index] { get; }
    }

    public interface DocumentWindow
    {
        PpWindowState WindowState { get; set; }

        void Activate();
    }
}
