namespace ValtaRa
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal class ResourceDefaultScores
    {
        private static CultureInfo resourceCulture;
        private static System.Resources.ResourceManager resourceMan;

        internal ResourceDefaultScores()
        {
        }

        internal static string defaultScoreGamerTag1
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag1", resourceCulture);
            }
        }

        internal static string defaultScoreGamerTag10
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag10", resourceCulture);
            }
        }

        internal static string defaultScoreGamerTag2
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag2", resourceCulture);
            }
        }

        internal static string defaultScoreGamerTag3
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag3", resourceCulture);
            }
        }

        internal static string defaultScoreGamerTag4
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag4", resourceCulture);
            }
        }

        internal static string defaultScoreGamerTag5
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag5", resourceCulture);
            }
        }

        internal static string defaultScoreGamerTag6
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag6", resourceCulture);
            }
        }

        internal static string defaultScoreGamerTag7
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag7", resourceCulture);
            }
        }

        internal static string defaultScoreGamerTag8
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag8", resourceCulture);
            }
        }

        internal static string defaultScoreGamerTag9
        {
            get
            {
                return ResourceManager.GetString("defaultScoreGamerTag9", resourceCulture);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager manager = new System.Resources.ResourceManager("ValtaRa.ResourceDefaultScores", typeof(ResourceDefaultScores).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }
    }
}
