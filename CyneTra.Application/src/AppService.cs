/*
 * Holds application-wide state: an AppInfo whose AppHome path anchors file lookups, a MapService,
 * and handles to native engine libraries in AppHome's Bin folder. Each constructor stores itself
 * in a static field that GetInstance returns, so callers reach the most recently built AppService.
 * SetAppHome must run before GetLogoFile or LoadDlls, because both build their paths from AppHome.
 * LoadDlls fills the four handle fields, the Has methods test them against zero, and UnloadDlls
 * frees them and resets them.
 */
using Prism.Events;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace CyneTra.Application
{
    public class AppService : BaseService, IAppService
    {

        #region Attributes

        /// <summary>
        /// Gets or sets application information
        /// </summary>
        public AppInfo AppInfo { get; set; }
        public MapService MapService { get; } = new MapService();
        private IEventAggregator m_pEventAggregator;
        /// <summary>
        /// Set by each constructor, so it is null until an AppService is built.
        /// </summary>
        private static AppService m_pService;

        public static AppService GetInstance()
        {
            return m_pService;
        }

        /// <summary>
        /// Native module handles where zero means not loaded; LoadDlls relies on this to skip a
        /// library that is already loaded.
        /// </summary>
        nint m_pEngineDll = IntPtr.Zero;
        nint m_pMKLDll = IntPtr.Zero;
        nint m_pSWMMEngineDll = IntPtr.Zero;
        nint m_pMSXEngineDll = IntPtr.Zero;
        #endregion
        #region CONSTRUCT - DESTRUCT


        /// <summary>
        /// COnstruct the service and instantiate AppInfo
        /// </summary>
        /// <param name="eventAggregator">Event aggregator</param>
        public AppService(IEventAggregator eventAggregator)
        {
            AppInfo = new AppInfo();
            m_pEventAggregator = eventAggregator;
            // Overwrites any earlier instance, so GetInstance follows the newest AppService.
            m_pService = this;
        }

        /// <summary>
        /// To construct the service in XAML - there is an error otherwize
        /// </summary>
        public AppService()
        {
            // This constructor leaves the event aggregator field unset.
            AppInfo = new AppInfo();
            m_pService = this;
        }

        public void SetAppHome(string sPath)
        {
            AppInfo.AppHome = sPath;
        }

        public string GetAppHome()
        {
            // AppInfo has a public setter and may be set to null, in which case an empty path is
            // returned.
            if (AppInfo == null)
                return "";
            return AppInfo.AppHome;
        }

        public string GetLogoFile()
        {
            if (AppInfo == null)
                return "";
            return Path.Combine(AppInfo.AppHome, "Bin\\Evrelor-Logo.svg");
        }

        /// <summary>
        /// Load the engine dlls
        /// </summary>
        /// <returns></returns>
        public bool LoadDlls()
        {
            if (AppInfo == null)
                return false;
            // bRes stays false, so every early exit reports failure, and only the end of the
            // method returns true.
            bool bRes = false;
            string sPath = AppInfo.AppHome + "\\Bin\\TwinWater.dll";
            if (!File.Exists(sPath))
            {
                MessageBox.Show(sPath + " doesn't exist.");
                return bRes;
            }
            // On a repeated call the existing handle is kept and the library is not loaded again.
            if (m_pEngineDll == IntPtr.Zero)
                m_pEngineDll = WinAPI.LoadLibrary(sPath);
            if (m_pEngineDll == IntPtr.Zero)
            {
                MessageBox.Show("Could not load " + sPath + "." + Marshal.GetLastWin32Error().ToString());
                return bRes;
            }

            var sPathMKL = AppInfo.AppHome + "\\Bin\\mkl_rt.2.dll";
            if (m_pMKLDll == IntPtr.Zero)
                m_pMKLDll = WinAPI.LoadLibrary(sPathMKL);


            // If TwinSWMM.dll is missing, the method returns false without a message, and
            // TwinWater.dll stays loaded.
            sPath = AppInfo.AppHome + "\\Bin\\TwinSWMM.dll";
            if (!File.Exists(sPath))
            {
                return bRes;
            }
            if (m_pSWMMEngineDll == IntPtr.Zero)
            {
                m_pSWMMEngineDll = WinAPI.LoadLibrary(sPath);
            }
            if (m_pSWMMEngineDll == IntPtr.Zero)
            {
                MessageBox.Show("Could not load " + sPath + "." + Marshal.GetLastWin32Error().ToString());
                return bRes;
            }

            // TwinMSX.dll is optional: if it is absent or fails to load, the method still returns
            // true, so callers check HasMSXEngineDllLoaded.
            sPath = AppInfo.AppHome + "\\Bin\\TwinMSX.dll";
            if (File.Exists(sPath))
            {
                if (m_pMSXEngineDll == IntPtr.Zero)
                    m_pMSXEngineDll = WinAPI.LoadLibrary(sPath);
            }
            return true;
        }

        public bool HasEngineDllLoaded()
        {
            return m_pEngineDll != IntPtr.Zero;
        }

        public bool HasSWMMEngineDllLoaded()
        {
            return m_pSWMMEngineDll != IntPtr.Zero;
        }

        public bool HasMSXEngineDllLoaded()
        {
            return m_pMSXEngineDll != IntPtr.Zero;
        }

        /// <summary>
        /// Frees the engine dlls loaded by LoadDlls
        /// </summary>
        public void UnloadDlls()
        {
            // Frees the libraries in the reverse of load order, then zeroes every handle so a
            // later LoadDlls loads them again.
            WinAPI.FreeLibrary(m_pMSXEngineDll);
            WinAPI.FreeLibrary(m_pSWMMEngineDll);
            WinAPI.FreeLibrary(m_pMKLDll);
            WinAPI.FreeLibrary(m_pEngineDll);
            m_pEngineDll = m_pMKLDll = m_pSWMMEngineDll = m_pMSXEngineDll = IntPtr.Zero;
        }
    }
    #endregion
}
