/*
 * Holds the current project's folder, connection string and key in a ProjectInfo and derives paths
 * from them, removing a "\.backups" segment so a backup location maps to the project's own folder.
 * The last constructed instance is stored statically for GetInstance. In this class the connection
 * string is built only by SetProjectPath, so it must run first.
 */
using System;
using System.IO;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using TelraTec.Model.Interface;
using Prism.Events;

namespace CyneTra.Application
{
	public class ProjectService : BaseService, IProjectService
	{
		#region | * Member Variants |
		public ProjectInfo ProjectInfo { get; set; }

		private IEventAggregator m_pEventAggregator;

		private static ProjectService m_pService = null;
		#endregion

		public static ProjectService GetInstance()
		{
			return m_pService;
		}

		public ProjectService(IEventAggregator eventAggregator)
		{
			ProjectInfo = new ProjectInfo();
			m_pEventAggregator = eventAggregator;

			m_pService = this;
		}

		public ProjectService()
		{
			ProjectInfo = new ProjectInfo();
			m_pService = this;
		}


		/// <summary>
		/// The segment is removed only when found past the first character; for example
		/// "C:\Proj\.backups" gives folder "C:\Proj" and "Data Source = C:\Proj\CyneTraDB.db;".
		/// </summary>
		public void SetProjectPath(string sPath)
		{
			if (sPath.IndexOf("\\.backups") > 0)
			{
				sPath = sPath.Replace("\\.backups", "");
			}

			ProjectInfo.ProjectFolder = sPath;
			ProjectInfo.ConnectionString = "Data Source = " + sPath + "\\CyneTraDB.db;";
		}

		/// <summary>
		/// With bAutoCreate false a missing folder is still returned, just not created.
		/// </summary>
		public string GetProjectFolder(bool bAutoCreate = true)
		{
			if (ProjectInfo == null) return "";

			var sProjectFolder = ProjectInfo.ProjectFolder;
			if (string.IsNullOrEmpty(sProjectFolder)) return "";

			if(sProjectFolder.IndexOf("\\.backups") > 0)
			{
				sProjectFolder = sProjectFolder.Replace("\\.backups", "");
			}

			if (!Directory.Exists(sProjectFolder))
			{
				if (bAutoCreate) Directory.CreateDirectory(sProjectFolder);
			}

			return sProjectFolder;
		}

		public string GetProjectDBConnectionString()
		{
			if (ProjectInfo == null) return "";
			// The stored folder is created before the connection string is returned.
			if (!Directory.Exists(ProjectInfo.ProjectFolder))
			{
				Directory.CreateDirectory(ProjectInfo.ProjectFolder);
			}
			return ProjectInfo.ConnectionString;
		}
		public void SetProjectKey(string sArcGISProjectFileLocation)
		{
			ProjectInfo.ProjectKey = sArcGISProjectFileLocation;
		}

		public string GetProjectKey()
		{
			if (ProjectInfo == null) return "";
			string sProjectKey = ProjectInfo.ProjectKey;
			if (sProjectKey.IndexOf("\\.backups") > 0)
			{
				sProjectKey = sProjectKey.Replace("\\.backups", "");
			}
			return sProjectKey;
		}

		public string GetProjectLocation()
		{
			string sFilePath = GetProjectKey();
			if(string.IsNullOrEmpty(sFilePath)) return "";

			var sFolderPath = Path.GetDirectoryName(sFilePath);
			return sFolderPath;
		}
	}
}
