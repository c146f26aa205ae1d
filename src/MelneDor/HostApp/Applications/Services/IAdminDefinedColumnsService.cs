/*
 * Holds admin-defined dynamic columns. The columns are initialised and cached, and each
 * presentation and field pair is queried for the cell data it supplies.
 */
using System.Collections.Generic;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.ViewModels;

namespace MelneDor.HostApp.Applications.Services {
    public interface IAdminDefinedColumnsService
    {
        void Init();
        void ClearCache();
        List<DynamicField> AdminDefinedColumns { get;  }
        DynamicFieldData GetDynamicData(IMediaLibraryClmPresentationViewModel pres, DynamicField dynamicField);
    }
}
