/*
 * Builds an online edit URL once authentication succeeds and a session and server URL are known,
 * mapping the mobile id to the server id; otherwise returns a fixed default address.
 */
using System;
using System.Windows;

namespace SeltaVo.Utils
{
	
	public class WebUtils
	{
		public static async System.Threading.Tasks.Task<String> GetEditingOnlineUrl( String id, String objectName )
		{
			string urlString = null;
			if (await Sync.CommFunc.AuthenticateIfNecessary() && !string.IsNullOrEmpty(SeltaVo.Sync.CommFunc.SfdcSessionId) && !string.IsNullOrEmpty(SeltaVo.Sync.CommFunc.SfdcUrl))
			{
				string sfid = Repository.RepoSync.getSFIdFromMobileId(id, objectName);
				if (!string.IsNullOrEmpty(sfid))
				{
					// Server ids of 20 or more characters get no edit URL and fall back to the
					// default.
					if (sfid.Length < 20)
					{
						urlString = String.Format("{0}/ui/#object/{1}/{2}/e", Sync.CommFunc.SfdcUrl, objectName, sfid);
					}
				}
			}

            if (string.IsNullOrEmpty(urlString))
            {
                urlString = "http://www.vendor.example";
            }
            return urlString;
        }
	}
}
