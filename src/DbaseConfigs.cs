using System;

namespace Libs
{
	/// <summary>
	/// Recorder settings. The constructor sets defaults only for video, alive time, overlay, disk,
	/// timing, lifetime and backup folder. Central-backup fields keep the type defaults: null, 0,
	/// DateTime.MinValue and false.
	/// </summary>
	public class DbaseConfigs
	{
        /// <summary>
        /// Maximo tempo permitido por video. (Segundos)
        /// </summary>
        public int videoMaxDuration;

        /// <summary>
        /// Tempo entre as bases enviarem o estado
        /// </summary>
        public int aliveTime;

        /// <summary>
        /// On screen display coordinate X
        /// </summary>
        public int OsdX;
        /// <summary>
        /// On screen display coordinate Y
        /// </summary>
        public int OsdY;
        /// <summary>
        /// gap between each pos line in the osd
        /// </summary>
        public int OsdGap;
        /// <summary>
        /// Espaco minimo em disco.(GB)
        /// </summary>
        public int minimumDiskSpace;
        /// <summary>
        /// Tempo maximo que uma base fica apagando as marcacoes da base e aguarda o proximo rec (milisegundos)
        /// </summary>
        public int cleanupTime;

        /// <summary>
        /// Tempo maximo permitido entre o CreateNamedEvent e o SetNamedEvent (milisegundos)
        /// </summary>
        public int markupTime;

        /// <summary>
        /// (Days) Tempo que o arquivos de dvr vao ficar no disco antes de serem apagados.
        /// </summary>
        public int dvrLifeTime;

        /// <summary>
        /// Memory link address where the dvr hdd is mapped.
        /// </summary>
        public string backupFolder;

        /// <summary>
        /// ip where the database is found
        /// </summary>
        public string centralIP;
        /// <summary>
        /// In case of multiple databases, which port is this one listening to?
        /// </summary>
        public int centralPort;
        /// <summary>
        /// The time in which this dvr should backup all grabbed images.
        /// </summary>
        public DateTime centralStartTime;
        /// <summary>
        /// Until when this dvr should backup all grabbed images.
        /// </summary>
        public DateTime centralEndTime;
        /// <summary>
        /// Is it actively backing up the images right now? (inside the previously defines time)
        /// </summary>
        public bool centralActive;
        
        //default configs
        public const int defVideoMaxDuration = 600;
        /// <summary>
        /// Units follow the field comments: GB for disk space, milliseconds for cleanup and markup,
        /// seconds for alive time, days for lifetime.
        /// </summary>
        public const int defMinimumDiskSpace = 5;
        public const int defCleanupTime = 100;
        public const int defMarkupTime = 100;
        public const int defAliveTime = 60;
        public const int defOsdX = 10;
        public const int defOsdY = 0;
        public const int defOsdGap = 35;
        public const int defDvrLifeTime = 7;
        public const string defBackupFolder = "C:\\Rendanex";

        #region Constructors
        /// <summary>
        /// Sets the recorder settings to their default values.
        /// </summary>
        public DbaseConfigs()
		{
            this.videoMaxDuration = defVideoMaxDuration;
            this.aliveTime = defAliveTime;

            this.OsdX = defOsdX;
            this.OsdY = defOsdY;
            this.OsdGap = defOsdGap;

            this.minimumDiskSpace = defMinimumDiskSpace;
            this.cleanupTime = defCleanupTime;
            this.markupTime = defMarkupTime;
            this.dvrLifeTime = defDvrLifeTime;
            this.backupFolder = defBackupFolder;
		}
        #endregion
    }
}
