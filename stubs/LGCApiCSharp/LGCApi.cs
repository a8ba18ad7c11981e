// Stand-in for LGCApiCSharp (the game center's native API, lgc_api2.dll), which cannot be had here.
// It reports the game center as not running: every call answers LGC_E_NOT_RUNNING and fills nothing.
namespace LGCApiCSharp
{
    public enum LGC_API_RESULT
    {
        LGC_S_OK = 0,
        LGC_E_NOT_RUNNING = 2
    }

    public static class LGCApi
    {
        public struct StringData
        {
            public string data;
        }

        public struct LoginInfo
        {
            public long LGCId;
            public StringData gameId;
            public StringData userName;
            public StringData realmId;
        }

        public struct PrepareRequirements
        {
            public enum RequirementType
            {
                UserLoggedIn = 1
            }

            public RequirementType requirementType;
            public bool isMandatory;

            public PrepareRequirements(RequirementType requirementType, bool isMandatory)
            {
                this.requirementType = requirementType;
                this.isMandatory = isMandatory;
            }
        }

        public static LGC_API_RESULT CreateGlobalInstance() => LGC_API_RESULT.LGC_E_NOT_RUNNING;

        public static LGC_API_RESULT FreeGlobalInstance() => LGC_API_RESULT.LGC_E_NOT_RUNNING;

        public static LGC_API_RESULT Prepare(ref PrepareRequirements requirements) => LGC_API_RESULT.LGC_E_NOT_RUNNING;

        public static LGC_API_RESULT IsLoginEnabled(ref bool enabled)
        {
            enabled = false;
            return LGC_API_RESULT.LGC_E_NOT_RUNNING;
        }

        public static LGC_API_RESULT GetLoginInfo(ref LoginInfo loginInfo) => LGC_API_RESULT.LGC_E_NOT_RUNNING;
    }
}
