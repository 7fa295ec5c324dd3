using System;
using System.Runtime.InteropServices;
using UDPRaceResultScraper.Specification.Constants;

namespace UDPRaceResultScraper.Specification.Packets
{
    /// <summary>
    /// Packet bodies keep the 29-byte header as raw bytes so the body fields start at offset 29.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    internal struct SessionPacket
    {
        /// <summary>
        /// The header is kept unparsed here and can be parsed separately as PacketHeader.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PacketDataSizeInBytesConstants.PacketHeader)]
        public byte[] bytesPacketHeader;

        public byte m_weather;					        // Weather - 0 = clear, 1 = light cloud, 2 = overcast
                                                        // 3 = light rain, 4 = heavy rain, 5 = storm
        public sbyte m_trackTemperature;			        // Track temp. in degrees Celsius
        public sbyte m_airTemperature;			        // Air temp. in degrees Celsius
        public byte m_totalLaps;				        // Total number of laps in this race
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_trackLength;			        // Track length in metres
        public byte m_sessionType;				        // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P
                                                        // 5 = Q1, 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ
                                                        // 10 = R, 11 = R2, 12 = R3, 13 = Time Trial
        public sbyte m_trackId;				            // -1 for unknown, see appendix
        public byte m_formula;					        // Formula, 0 = F1 Modern, 1 = F1 Classic, 2 = F2,
                                                        // 3 = F1 Generic, 4 = Beta, 5 = Supercars
                                                        // 6 = Esports, 7 = F2 2021
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_sessionTimeLeft;		        // Time left in session in seconds
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] m_sessionDuration;		        // Session duration in seconds
        public byte m_pitSpeedLimit;			        // Pit speed limit in kilometres per hour
        public byte m_gamePaused;                      // Whether the game is paused – network game only
        public byte m_isSpectating;				        // Whether the player is spectating
        public byte m_spectatorCarIndex;		        // Index of the car being spectated
        public byte m_sliProNativeSupport;		        // SLI Pro support, 0 = inactive, 1 = active
        public byte m_numMarshalZones;			        // Number of marshal zones to follow
        /// <summary>
        /// Marshal zones are not decoded, only skipped by size so the later fields land at the
        /// right offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 105)]
        public byte[] bytesMarshalZone;

        public byte m_safetyCarStatus;                 // 0 = no safety car, 1 = full
                                                        // 2 = virtual, 3 = formation lap
        public byte m_networkGame;                      // 0 = offline, 1 = online
        public byte m_numWeatherForecastSamples;        // Number of weather samples to follow
        /// <summary>
        /// Weather samples are kept raw only to hold the layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] bytesWeatherForecastSamples;

        public byte m_forecastAccuracy;			        // 0 = Perfect, 1 = Approximate
        public byte m_aiDifficulty;                    // AI Difficulty rating – 0-110
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_seasonLinkIdentifier;	        // Identifier for season - persists across saves
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_weekendLinkIdentifier;	        // Identifier for weekend - persists across saves
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_sessionLinkIdentifier;	        // Identifier for session - persists across saves
        public byte m_pitStopWindowIdealLap;            // Ideal lap to pit on for current strategy (player)
        public byte m_pitStopWindowLatestLap;          // Latest lap to pit on for current strategy (player)
        public byte m_pitStopRejoinPosition;           // Predicted position to rejoin at (player)
        public byte m_steeringAssist;                  // 0 = off, 1 = on
        public byte m_brakingAssist;                   // 0 = off, 1 = low, 2 = medium, 3 = high
        public byte m_gearboxAssist;                   // 1 = manual, 2 = manual & suggested gear, 3 = auto
        public byte m_pitAssist;                       // 0 = off, 1 = on
        public byte m_pitReleaseAssist;                // 0 = off, 1 = on
        public byte m_ERSAssist;                       // 0 = off, 1 = on
        public byte m_DRSAssist;                       // 0 = off, 1 = on
        public byte m_dynamicRacingLine;               // 0 = off, 1 = corners only, 2 = full
        public byte m_dynamicRacingLineType;           // 0 = 2D, 1 = 3D
        /// <summary>
        /// Compared with GameModeIds, for example OnlineCustom = 7.
        /// </summary>
        public byte m_gameMode;                        // Game mode id - see appendix
        public byte m_ruleSet;                         // Ruleset - see appendix
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_timeOfDay;                     // Local time of day - minutes since midnight
        public byte m_sessionLength;                   // 0 = None, 2 = Very Short, 3 = Short, 4 = Medium
                                                        // 5 = Medium Long, 6 = Long, 7 = Full

        // Units
        public byte m_speedUnitsLeadPlayer;            // 0 = MPH, 1 = KPH
        public byte m_temperatureUnitsLeadPlayer;      // 0 = Celsius, 1 = Fahrenheit
        public byte m_speedUnitsSecondaryPlayer;       // 0 = MPH, 1 = KPH
        public byte m_temperatureUnitsSecondaryPlayer; // 0 = Celsius, 1 = Fahrenheit
        /// <summary>
        /// Counts periods in the session, which is separate from the SCAR events collected per lap.
        /// </summary>
        public byte m_numSafetyCarPeriods;             // Number of safety cars called during session
        public byte m_numVirtualSafetyCarPeriods;      // Number of virtual safety cars called
        public byte m_numRedFlagPeriods;               // Number of red flags called during session
        public byte m_equalCarPerformance;             // 0 = Off, 1 = On
        public byte m_recoveryMode;                    // 0 = None, 1 = Flashbacks, 2 = Auto-recovery
        public byte m_flashbackLimit;                  // 0 = Low, 1 = Medium, 2 = High, 3 = Unlimited
        public byte m_surfaceType;                     // 0 = Simplified, 1 = Realistic
        public byte m_lowFuelMode;                     // 0 = Easy, 1 = Hard
        public byte m_raceStarts;                      // 0 = Manual, 1 = Assisted
        public byte m_tyreTemperature;                 // 0 = Surface Only, 1 = Surface & Carcass
        public byte m_pitLaneTyreSim;                  // 0 = On, 1 = Off
        public byte m_carDamage;                       // 0 = Off, 1 = Reduced, 2 = Standard, 3 = Simulation
        public byte m_carDamageRate;                   // 0 = Reduced, 1 = Standard, 2 = Simulation
        public byte m_collisions;                      // 0 = Off, 1 = Player-to-Player Off, 2 = On
        public byte m_collisionsOffForFirstLapOnly;    // 0 = Disabled, 1 = Enabled
        public byte m_mpUnsafePitRelease;              // 0 = On, 1 = Off (Multiplayer)
        public byte m_mpOffForGriefing;                // 0 = Disabled, 1 = Enabled (Multiplayer)
        public byte m_cornerCuttingStringency;         // 0 = Regular, 1 = Strict
        public byte m_parcFermeRules;                  // 0 = Off, 1 = On
        public byte m_pitStopExperience;               // 0 = Automatic, 1 = Broadcast, 2 = Immersive
        public byte m_safetyCar;                       // 0 = Off, 1 = Reduced, 2 = Standard, 3 = Increased
        public byte m_safetyCarExperience;            // 0 = Broadcast, 1 = Immersive
        public byte m_formationLap;                    // 0 = Off, 1 = On
        public byte m_formationLapExperience;         // 0 = Broadcast, 1 = Immersive
        public byte m_redFlags;                        // 0 = Off, 1 = Reduced, 2 = Standard, 3 = Increased
        public byte m_affectsLicenceLevelSolo;        // 0 = Off, 1 = On
        public byte m_affectsLicenceLevelMP;           // 0 = Off, 1 = On
        public byte m_numSessionsInWeekend;            // Number of sessions in the weekend
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] m_weekendStructure;              // List of session types in the weekend, one for each
                                                        // possible session
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_sector2LapDistanceStart;       // Distance in m around track where sector 2 starts
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_sector3LapDistanceStart;       // Distance in m around track where sector 3 starts
    }
    
    /// <summary>
    /// 29 + 1 + 60 * 22 = 1350, matching PacketSizeInBytesConstants.ParticipantsPacket.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    internal struct ParticipantsPacket
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PacketDataSizeInBytesConstants.PacketHeader)]
        public byte[] m_header;

        /// <summary>
        /// Only the first m_numActiveCars of the 22 slots hold real participants.
        /// </summary>
        public byte m_numActiveCars;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PacketDataSizeInBytesConstants.ParticipantData * 22)]
        public byte[] m_participants;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    internal struct FinalClassificationPacket
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PacketDataSizeInBytesConstants.PacketHeader)]
        public byte[] m_header;

        /// <summary>
        /// Only the first m_numCars of the 22 entries are meaningful.
        /// </summary>
        public byte m_numCars;
        /// <summary>
        /// 29 + 1 + 45 * 22 = 1020, matching FinalClassificationPacket.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PacketDataSizeInBytesConstants.FinalClassificationData * 22)]
        public byte[] m_classificationData;
    }
    
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    internal struct LapDataPacket
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PacketDataSizeInBytesConstants.PacketHeader)]
        public byte[] bytesPacketHeader;

        /// <summary>
        /// 29 + 57 * 22 + 2 = 1285, matching LapDataPacket.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PacketDataSizeInBytesConstants.LapData * 22)]
        public byte[] m_lapData;

        /// <summary>
        /// 255 means no such car.
        /// </summary>
        public byte m_timeTrialPBCarIdx;			    // Index of Personal Best car in time trial (255 if invalid)
        public byte m_timeTrialRivalCarIdx;		    // Index of Rival car in time trial (255 if invalid)
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    internal struct EventPacket
    {
        /// <summary>
        /// The event packet is the header, a 4-byte ASCII code and a 12-byte union whose layout
        /// depends on the code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PacketDataSizeInBytesConstants.PacketHeader)]
        public byte[] m_header;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_eventStringCode;
        /// <summary>
        /// Only the leading bytes matter per code: 2 for overtake and safety car, 7 for penalty.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] m_eventDetails;
    }
}
