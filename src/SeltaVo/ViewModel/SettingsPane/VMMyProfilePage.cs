/*
 * Loads the most recently modified user_detail__v record when constructed and exposes it as
 * UserDetailModel. The query asks for a fixed set of fields, ordered by modified date with newest
 * first, and limited to one row.
 */
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class VMMyProfilePage : TortenexObservableObject
    {
        public MUserDetail UserDetailModel { get; private set; }

        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMMyProfilePage()
        {
            // The query runs at construction, so UserDetailModel is ready, or null, as soon as the
            // page exists. It is never reloaded afterwards.
            Initialize();
        }

        private void Initialize()
        {
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "user_detail__v";
            dataService.SelectFields = new HashSet<string>
            {
                "id",
                "photo_file__v",
                "digital_business_card_photo_url__v",
                "ownerid__v",
                "modified_date__v"
            };
            // datetime() makes the ordering compare the stored modified date as a date-time value.
            // "limit 1" keeps only the newest row.
            dataService.OrderByClause = "order by datetime(modified_date__v) desc limit 1";
            dataService.Execute(true);

            var resultList = dataService.GetSObjects();
            // UserDetailModel stays null when there are no rows. It also stays null when the first
            // row is not an MUserDetail, because of the "as" cast.
            if (resultList != null && resultList.Count > 0)
                UserDetailModel = resultList[0] as MUserDetail;
        }
    }
}
