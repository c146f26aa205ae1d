/*
 * Exposes app bar feature flags through a shared instance. One flag says whether account planning
 * is enabled by a setting; the other says whether medical insight metadata is present.
 */
using SeltaVo.ViewModel;
using SeltaVo.Util;
using SeltaVo.Settings;
using SeltaVoCommonData;
using SeltaVo.Database;
using SeltaVo.Service;
using SeltaVo.ViewModel.Interfaces;
using Vql.Common.PrimitiveTypes;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    public class VMAppBar : TortenexObservableObject
    {
        static VMAppBar instance;
        private bool _accountPlanEnabled;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Created on first access and reused afterward.
        /// </summary>
        public static VMAppBar Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new VMAppBar();
                }
                return instance;
            }
        }

        public VMAppBar()
        {
        }
        public bool AccountPlanEnabled
        {
            // True only when the setting equals exactly 1.
            get { return TortenexSettings.KAMEnable == 1; }
            
        }
        public bool MedicalInsightsEnabled
        {
            // True when the metadata provider returns a describe result for the medical_insight__v
            // object.
            get { return (_metadataProvider.GetDescribeObjectResult("medical_insight__v") != null); }
        }
    }
}
