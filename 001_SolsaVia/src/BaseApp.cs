/*
 * Holds one process-wide app instance whose configuration profile and features are read through
 * static members; SetCurrentInstance has to run first, or Profile and Features return null.
 */
using SolsaVia.Core;
using SolsaVia.Core.Entities;
using SolsaVia.Core.Entities.Scorecards;
using SolsaVia.Environment.Configuration;

namespace SolsaVia
{
    public abstract class BaseApp
    {
        private static BaseApp _baseAppInstance;

        protected readonly IConfigurationProfile _profile;

        public abstract string AppCenterKey { get; }

        public BaseApp(IConfigurationProfile profile)
        {
            _profile = profile;
        }

        public static BaseApp GetInstance()
        {
            return _baseAppInstance;
        }

        public static void SetCurrentInstance(BaseApp baseApp) => _baseAppInstance = baseApp;

        public static IConfigurationProfile Profile => _baseAppInstance?._profile;

        /// <summary>
        /// Null also when the profile's Features object is not a MyGolfAppFeatures.
        /// </summary>
        public static MyGolfAppFeatures Features => Profile?.Features as MyGolfAppFeatures;


    }
}
