namespace Galvilix.Utility {
    public class RuleConfigInfo
        {
            // These constants are used as keys to the configuration file we maintain
            // for all of the rules.  The XML snippet below is the easiest way to
            // represent the structure of the configured rules configuration file
            //
            // <config>
            //     <rule_id value="{7A2FA50E-381F-4faf-A6F7-6AE0C8378EA1}" 
            //             progress="1" 
            //             last="05/01/2006 1:38 PM" 
            //             first="05/01/2006 1:29 PM" 
            //             success="0" 
            //             fail="1" />
            // </config>
            //
            // RuleConfigInfo.DefaultRulesXML references the rules we ship "by default" with autobackup
            // when someone installs it. [NOTE: This file cannot be "updated" by patches like this...
            // we need to wipe it out].  On the other hand...ConfiguredRules is like a container to store all
            // of the rules configured.  New rules can be added, but existing rules will remain untouched.
            public const string DefaultRulesXML   = "config\\DefaultRules.xml";
            /// <summary>
            /// Paths are relative and use Windows backslashes; the config and providers entries
            /// name a subfolder, while BackupRulesXML is a bare file name with no folder.
            /// </summary>
            public const string BackMeUpXML       = "config\\BackMeUp.xml";
            public const string BackupRulesXML    = "BackupRules.xml";
            public const string RegisteredProvidersXML    = "providers\\RegisteredProviders.xml";
            
            // Constants based on rule index
            public const string STANDARD	= "0";
            /// <summary>
            /// STANDARD is the plain string "0" rather than a GUID like PREMIUM and PRO, so code
            /// that parses these values as GUIDs cannot treat all three alike.
            /// </summary>
            public const string PREMIUM		= "830646B3-284E-416b-879A-A56CB8DD5470";
            public const string PRO			= "33E4843A-9FFD-4696-B776-17479D844DC4";

            // The rules of the two folders of a sync plan.
            public const string SYNC_LEFT_DRIVE_RULE_ID  = "5E0C7B6A-2B1D-4C1F-9E57-0A1D3C4B5E61";
            public const string SYNC_RIGHT_DRIVE_RULE_ID = "5E0C7B6A-2B1D-4C1F-9E57-0A1D3C4B5E62";

            /// <summary>
            /// "STANDARD", "PREMIUM" or "PRO": the product level of ProductInfo/ProductLevel.
            /// </summary>
            public static string GetProductTypeDesc()
            {
                switch (ConfigManager.Instance.ProductLevel)
                {
                    case PREMIUM:
                        return "PREMIUM";
                    case PRO:
                        return "PRO";
                    default:
                        return "STANDARD";
                }
            }

            // Constants used for various forms used for managing rules
            public const string AddUserApps        = "add_user_apps";
            /// <summary>
            /// The string values, not the constant names, are what the configuration file stores.
            /// Renaming a constant is harmless, but changing a value leaves entries already written
            /// under the old key unread.
            /// </summary>
            public const string BuildType          = "build_type";
            public const string ConfigPanelContainer   = "config_panel_container";
            public const string ConfigureDrive     = "configure_drive";
            public const string ConfiguredRules	   = "configured_rules";
            public const string CopyOneClick       = "copy_oneclick";
            public const string DefaultRuleID      = "default_rule_id";
            /// <summary>
            /// This key is camelCase, unlike the snake_case keys around it; the exact spelling is
            /// the key.
            /// </summary>
            public const string DestinationType    = "destinationType";
            public const string EmailList          = "emaillist";
            /// <summary>
            /// Unlike its neighbours, this key contains a space and capitals, and it is matched
            /// exactly as written.
            /// </summary>
            public const string JobName            = "Job Name";
            public const string Max                = "max";
            public const string MyRecentPicturesDest = "my_recent_pictures_dest";
            public const string OriginalTask = "original_task";
            public const string Preconfig          = "preconfig";
            public const string ProviderInstanceID = "provider_instance_id";
            public const string ProviderInstanceName = "provider_instance_name";
            public const string ProviderInstanceSettings = "provider_instance_settings";

            public const string ProviderName       = "provider_name";
            public const string ProviderType       = "provider_type";
            public const string QPCurrentProviderType    = "qp_current_provider_type";
            public const string Rules              = "rules";
            public const string SelectedProvider   = "selected_provider";
            public const string SelectedRadio      = "selected_radio";
            public const string Source             = "source";
            public const string SpaceInfo          = "space_info";
            public const string SubscribeBaseDownloadPath = "subscribe_base_download_path";
            public const string SubscribeShareList = "subscribe_share_list";
            public const string Tally              = "tally";
            public const string TallyCommand       = "tally_command";
            public const string Task               = "task";

            public const string UserSelectedPath   = "UserSelectedPath";

            // Used for RssSites
            public const string RssSites           = "RssSites";


            // Constants for PhotoCD resizes
            public const string PhotoResize = "photo_resize";
            public const string VideoResize = "video_resize";

            // for facebook rule
            public const string FaceBookLocation = "FaceBookLocation";
            public const string FaceBookDescription = "FaceBookDescription";

            public const string InitialPublishPlan = "InitialPublishPlan";
            public const string EnticePublishPlan = "EnticePublishPlan";
            public const string DontShowEnticePublishPlan = "DontShowEnticePublishPlan";
            public const string DontShowSplashScreen = "DontShowSplashScreen";

            // Constants used for Predifined source
            public const string MY_COMPUTER_ID       = "D3426A11-4DA5-43bd-946B-B66F6907C30A";
            public const string MY_DOCUMENT_ID       = "213D358D-D0C0-40E9-86D9-914ADD631CDE";
            public const string MY_PICTURES_ID       = "3D39CBB5-8CC3-422e-BC5F-BC8346F52BDD";
            public const string MY_VIDEOS_ID         = "C267C983-15CD-4707-82E1-D35FF4B0D693";
            public const string DESKTOP_ID           = "F5C85849-26D2-4942-8382-9A3532E8ED59";
            public const string IE_FAVORITES_ID      = "7C1D9506-70B4-41c3-B1BC-7363EB1BD071"; 
            public const string RSS_NEWS_ID          = "82DFDF34-B909-46D9-A24F-2977D3F4D4A7"; 
            public const string OUTLOOK_ID           = "53626F3D-382A-4fbf-9B4E-D5161555E963";
            public const string OUTLOOK_CONTACT_ID   = "73C40A35-1431-4A67-9A6A-177EE099444F";
            /// <summary>
            /// This has the same value as OUTLOOK_CONTACT_ID, so a match on ID alone cannot tell
            /// the two apart.
            /// </summary>
            public const string OUTLOOK_CONTACT_IPOD_ID    = "73C40A35-1431-4A67-9A6A-177EE099444F";
            public const string OUTLOOK_EMAIL_IPOD_ID      = "79E5B59F-E2CB-4A70-919E-30BE4999A449";
            public const string OUTLOOK_EXPRESS_ID   = "24E2DABF-597E-42b1-8F35-29852558CA72"; 
            public const string WINDOW_MAIL_ID       = "8FA9D762-2301-4A4C-AB57-58CA500FB529"; 
            public const string WORD_PROCESSING_ID   = "9D497816-F451-4319-BC8A-A29F54D13A88";
            public const string FINANCIAL_FILES_ID   = "C9C76660-0E60-4549-B310-0D71C586C5F6";
            public const string BOOKMARKS_ID         = "FB056C24-BBCE-4790-8112-0080980430A0";
            public const string MUSIC_ID             = "891FD160-92B3-4c13-BCDB-6688053906FF";
            public const string PICTURES_ID          = "5DE283E7-7E31-4c19-800A-0EDF9CEE3664";
            public const string VIDEO_ID             = "631E23D7-B381-44d5-8201-4204FE508CF3";
            public const string RECENT_PICTURES_ID      = "07DE00DA-6918-44F5-9ECA-628A3B3A6F81"; 
            public const string TAG_ID               = "22F9C564-21B7-420F-9876-D514C00CDD00"; 
            public const string PROGRAM_FILES_ID     = "A1187FA7-8DF2-4594-BC70-19769EE96687"; 
            public const string DRIVE_ID             = "52EE985E-96A1-4D59-A9DA-162A1F718437"; 
            public const string VIRTUAL_DISK_ID      = "7CC3174C-AA95-4770-AD79-EE4339FDCF0C";
            // Constants used for Predefined Destinations                                     
            public const string TEMP_LOG_ID          = "42C43D6A-8860-44DB-9936-C2714EE2FCE5"; 
            public const string SYSTEM_FOLDER_ID     = "0CDC103E-20E6-4708-A44C-240DF68A0C71";

            // ID constants for sync left dir and right dir (iextend per directory sync)
            public const string SYNC_LEFT_DIR_RULE_ID = "469CBA5B-2410-4582-8E72-CBAC8269483E";
            public const string SYNC_RIGHT_DIR_RULE_ID = "8149A463-37C3-40A0-9A97-4C0803913CAC";
            
            // Constant used when we want something to be a unique, but don't know what to use
            public const string DUMMY_ID = "00000000-0000-0000-0000-000000000000";
        }
}
