/*
 * Reads the reorder and delete PNG icons from the asset folder under the application base
 * directory. It stores each file as a base64 string in _reorderIcon and _removeIcon for the
 * preview to use.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.SynoTor.Proxies;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using static SeltaVo.ViewModel.Email.VMPreviewEmail;

namespace SeltaVo.ViewModel.Email
{
    public partial class VMPreviewEmail : TortenexObservableObject
    {
        /// <summary>
        /// asynchronously loads base64 strings of the reorder and remove icons
        /// </summary>
        async Task loadIcons()
        {
            // Any failure is logged and not rethrown, so an icon whose read did not finish keeps
            // its previous value.
            try
            {
                var path = AppDomain.CurrentDomain.BaseDirectory;

                // For example, a base directory of C:\App\ gives
                // C:\App\CRMDesktopResources\Assets\icon_btn_reorder.scale-100.png.
                using (FileStream fs = File.OpenRead(Path.Combine(path, @"CRMDesktopResources\Assets", "icon_btn_reorder.scale-100.png")))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // The whole file is read in one call, with its length cast to int.
                    var resG = br.ReadBytes((int)(fs.Length));
                    _reorderIcon = Convert.ToBase64String(resG);
                }
                using (FileStream fs = File.OpenRead(Path.Combine(path, @"CRMDesktopResources\Assets", "icon_btn_delete.scale-100.png")))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    var resG = br.ReadBytes((int)(fs.Length));
                    _removeIcon = Convert.ToBase64String(resG);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteException("loadIcons", ex);
            }

        }
    }
}
