using System;
using System.Threading;

using CyneTra.Core.Common;
using System.IO;
using CyneTra.Core.Info;

using System.Windows;
using Prism.Events;

namespace CyneTra.Application
{
    /// <summary>
    /// 프로젝트 상태에 대한 서비스
    /// </summary>
    public class ProjectService : BaseService, IProjectService
    {
        #region Member Variable Lists

        private IEventAggregator m_pEventAggregator;
        public ProjectInfo ProjectInfo { get; set; }
        /// <summary>
        /// Starts at 1 and only ever increases. Callers keep a revision and compare it later to see
        /// whether the project context changed in between.
        /// </summary>
        private long m_contextRevision = 1;

        /// <summary>
        /// 프로젝트와 연결된 ArcGIS 프로젝트 파일 절대경로입니다.
        /// 현재 프로세스에서 로드된 프로젝트만 저장하며 세션 상태에는 포함하지 않습니다.
        /// </summary>
        public string ProjectFilePath { get; private set; }

        /// <summary>
        /// 현재 바인딩된 프로젝트 문맥의 단조 증가 revision을 반환합니다.
        /// Reset 또는 프로젝트 식별자 변경 시 증가합니다.
        /// </summary>
        public long ContextRevision => Interlocked.Read(ref m_contextRevision);

        /// <summary>
        /// 바인딩되지 않은 상태를 포함해 현재 ArcGISProject 객체의 프로젝트 경로를 기록합니다.
        /// </summary>
        public void SetProjectFilePath(string projectFilePath)
        {
            // The comparison ignores case, so setting the same path with different casing does not
            // bump the revision but still stores the new casing.
            if(!string.Equals(ProjectFilePath, projectFilePath, StringComparison.OrdinalIgnoreCase))
                Interlocked.Increment(ref m_contextRevision);

            ProjectFilePath = projectFilePath;
        }

        /// <summary>
        /// Holds the most recently constructed instance. GetInstance returns null until some
        /// constructor has run.
        /// </summary>
        private static ProjectService m_pService = null;

        #endregion

        #region Constructors
        /// <summary>
        /// 생성자 Instance method
        /// </summary>
        public ProjectService(IEventAggregator eventAggregator)
        {
            ProjectInfo = new ProjectInfo();
            m_pEventAggregator = eventAggregator;
            m_pService = this;
        }

        /// <summary>
        /// 생성자 Instance method
        /// </summary>
        public ProjectService()
        {
            ProjectInfo = new ProjectInfo();
            m_pService = this;
        }
        #endregion

        #region Methods

        public static ProjectService GetInstance()
        {
            return m_pService;
        }

        /// <summary>
        /// 프로젝트 경로 지정 Instance method
        /// </summary>
        public void SetProjectPath(string sPath)
        {
            // A "\.backups" segment is only removed when it is not at index 0, and every
            // occurrence is removed. For example, "C:\Data\.backups\P1" becomes "C:\Data\P1".
            if(sPath.IndexOf("\\.backups") > 0)
            {
                sPath = sPath.Replace("\\.backups", "");
            }

            // The revision check runs on the stripped path, so a backup path and its main path
            // count as the same folder.
            if(!string.Equals(ProjectInfo.ProjectFolder, sPath, StringComparison.OrdinalIgnoreCase))
            {
                Interlocked.Increment(ref m_contextRevision);
            }

            ProjectInfo.ProjectFolder = sPath;
            // The database file is always CyneTraDB.db inside the stripped project folder.
            ProjectInfo.ConnectionString = "Data Source = " + sPath + "\\CyneTraDB.db;";
        }

        /// <summary>
        /// 프로젝트 폴더를 반환합니다 Instance method
        /// </summary>
        public string GetProjectFolder(bool bAutoCreate = true)
        {
            if (ProjectInfo == null) return "";

            var sPath = ProjectInfo.ProjectFolder;
            // With no folder set, this returns "" and creates no directory.
            if (string.IsNullOrEmpty(sPath)) return "";

            if (sPath.IndexOf("\\.backups") > 0)
            {
                sPath = sPath.Replace("\\.backups", "");
            }

            if (!Directory.Exists(sPath))
            {
                // When bAutoCreate is false, the path is returned even if the folder does not
                // exist.
                if (bAutoCreate)  Directory.CreateDirectory(sPath);                
            }

            return sPath;
        }

        /// <summary>
        /// 프로젝트 DB 연결경로를 반환합니다 Instance method
        /// </summary>
        public string GetProjectDBConnectionString()
        {
            if (ProjectInfo == null) return "";

            // The folder is created before the connection string is returned, so the database file
            // has a directory to live in.
            if (!Directory.Exists(ProjectInfo.ProjectFolder))
            {
                Directory.CreateDirectory(ProjectInfo.ProjectFolder);                
            }
            return ProjectInfo.ConnectionString;
        }

        /// <summary>
        /// 프로젝트 키를 지정 Instance method
        /// </summary>
        public void SetProjectKey(string sArcGISProjectFileLocation)
        {
            // A key change clears ProjectFilePath so a path from the previous project is not kept
            // with the new key. Call SetProjectFilePath after SetProjectKey, or the path is lost.
            if(!string.Equals(ProjectInfo.ProjectKey, sArcGISProjectFileLocation, StringComparison.OrdinalIgnoreCase))
            {
                Interlocked.Increment(ref m_contextRevision);
                ProjectFilePath = null;
            }

            ProjectInfo.ProjectKey = sArcGISProjectFileLocation;
        }


        /// <summary>
        /// 프로젝트 키를 반환합니다 Instance method
        /// </summary>
        public string GetProjectKey()
        {
            if (ProjectInfo == null) return "";

            var sProjectKey = ProjectInfo.ProjectKey;
            if (string.IsNullOrEmpty(sProjectKey)) return "";            

            if (sProjectKey.IndexOf("\\.backups") > 0)
            {
                sProjectKey = sProjectKey.Replace("\\.backups", "");
            }

            return sProjectKey;
        }
        /// <summary>
        /// 프로젝트 폴더를 반환합니다 Instance method
        /// </summary>
        public string GetProjectLocation()
        {
            var sProjectKey = GetProjectKey();
            if (string.IsNullOrEmpty(sProjectKey)) return "";

            // This is the directory of the key, e.g. "C:\Maps\Site.proj" gives "C:\Maps".
            return Path.GetDirectoryName(sProjectKey);
        }


        /// <summary>
        /// Bumps the revision even when nothing is loaded. References to the old ProjectInfo keep
        /// their previous values.
        /// </summary>
        public void Reset()
        {
            Interlocked.Increment(ref m_contextRevision);
            ProjectInfo = new ProjectInfo();
            ProjectFilePath = null;
        }

        #endregion
    }
}
