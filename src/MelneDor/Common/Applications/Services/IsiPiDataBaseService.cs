/*
 * Loads the active ISI, PI and boxed-warning PI footer messages in the EngageLink category from
 * the main database's message__v table. Each public property runs a fresh query through
 * GetMessageVod on every read, with no caching. When the table has a label_set__v column, rows for
 * the login user's label set are gathered ahead of rows with no label set, and duplicates are then
 * removed so the label-set rows take precedence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using SeltaVo.Logic;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace MelneDor.Common.Applications.Services
{
    public class IsiPiDataBaseService : IIsiPiDataBaseService
    {
        private IDataBaseService _dataBaseService;
        public IsiPiDataBaseService(IDataBaseService dataBaseService)
        {
            _dataBaseService = dataBaseService;
        }

        public List<message__v> IsiFooterTortenexMessage => GetMessageVod("ISI_FOOTER");
        public List<message__v> PiFooterTortenexMessage => GetMessageVod("PI_FOOTER");
        public List<message__v> PiBoxedWarningFooterTortenexMessage => GetMessageVod("PI_BOXED_WARNING_FOOTER");

        private List<message__v> GetMessageVod(string messageName)
        {
            // If the message__v table is absent, an empty list is returned and no query runs.
            var conn = _dataBaseService.MainDbConn;
            if (!_dataBaseService.DoesTableExist(conn, "message__v"))
                return new List<message__v>();

            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            metadataProvider.GetUserInfo();
            var userLabelSet = MUser.LoginUser.label_set__sys;
            var messages = new List<message__v>();
            if (metadataProvider.DoesFieldExist("message__v", "label_set__v"))
            {
                if (userLabelSet.IsSomething())
                {
                    // Single quotes are doubled because the label set is inlined into the SQL text
                    // as a string literal.
                    var labelSetLiteral = userLabelSet.Replace("'", "''");
                    messages.AddRange(
                    _dataBaseService.Query<message__v>(conn,
                        $"SELECT * from message__v where name__v='{messageName}' and category__v='{MessageCatalogConstants.MSG_CAT_ENGAGELINK}' and active__v='true' and label_set__v='{labelSetLiteral}'")
                    );
                }
                // Rows with no label set are added after the rows for the user's label set. Like
                // the first query, this one only returns active rows.
                messages.AddRange(
                    _dataBaseService.Query<message__v>(conn,
                $"SELECT * from message__v where name__v='{messageName}' and category__v='{MessageCatalogConstants.MSG_CAT_ENGAGELINK}' and active__v='true' and (label_set__v='' OR label_set__v is NULL)")
                );

            }
            else
            {
                messages.AddRange(
                    _dataBaseService.Query<message__v>(conn,
                        $"SELECT * from message__v where name__v='{messageName}' and category__v='{MessageCatalogConstants.MSG_CAT_ENGAGELINK}' and active__v='true'")
                    );
            }
            // DistinctBy keeps the first row per (language__v, name__v) pair, so a label-set row
            // wins over an unlabeled one; for example, en rows from both queries leave only the
            // label-set row.
            return messages.DistinctBy(msg => (msg.language__v, msg.name__v)).ToList();
        }
    }
}
