/*
 * Reads multichannel cycle plan data from the local SQLite store and turns it into the picklists,
 * records and status values that the cycle plan screens use. It covers channel, product, status
 * and location picklists, targets, plan channels and plan products, and attainment statuses
 * computed locally. It reads data in two ways. Some methods build SQL text, run it on a pooled
 * connection that is locked for the whole read, and read the columns by position. Others configure
 * DataServiceFactory handlers with an object, fields, a filter and parent or child relations, then
 * call Execute. Static state is shared by all callers: a product column list and select statement
 * built lazily by InitFLSMCCPProductFields, caches of targets and of plan channels, and a lazily
 * computed team switch flag, all reset by Clear. Many methods catch errors, log them, and return
 * null, an empty list or a partial result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.MCCP;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MCCP;

namespace SeltaVo.Repository
{
  /// <summary>
  /// Every member is static, so all callers share the caches, settings and lazily built statement
  /// below; the class holds no per-instance state.
  /// </summary>
  public class RepoMCCP
  {
      /// <summary>
      /// Looked up through the service locator on every access rather than stored; several methods
      /// copy it into a local so it is looked up once per call.
      /// </summary>
      private static IMetadataProvider MetadataProvider =>
          CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
    /// <summary>
    /// Text for the leading none entry of the product picklist, used as its group name, product id
    /// and product name. It is public and writable, so a new value affects every later picklist.
    /// </summary>
    public static string noneText = MessageManager.StringNone;
    /// <summary>
    /// Group label for products whose detail group name comes back empty. It is read from the
    /// message catalog once, when the class is first initialized.
    /// </summary>
    private static string commonText = MessageManager.getMessageCatalogWithDefault(
      MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common");
    /// <summary>
    /// Label and id of the first entry GetChannelPickList adds for a non-empty plan id; it is read
    /// once at class initialization.
    /// </summary>
    private static string allText = MessageManager.getMessageCatalogWithDefault(
      MessageCatalogConstants.MSG_COMMON_ALL, MessageCatalogConstants.MSG_CAT_COMMON, "All");

    /// <summary>
    /// Every candidate product column, with its owning object, an existence flag and its position;
    /// it is replaced by InitFLSMCCPProductFields and cleared by Clear.
    /// </summary>
    private static List<FLSAccessField> MCCPProductFields;
    /// <summary>
    /// Names of the product columns that exist, in select order. GetMCCPProducts uses a name's
    /// position in this list as its reader column index, so this list must stay in step with
    /// GetMCCPProductsSelectionStatement.
    /// </summary>
    private static List<string> FLSMCCPProductFields;
    /// <summary>
    /// Select, join and "where " text built from the columns in FLSMCCPProductFields. Callers
    /// append their own filter and sort to it.
    /// </summary>
    private static string GetMCCPProductsSelectionStatement;

    /*===================================================*/
    //Method: CyclePlanIdState
    //Description: returns the active cycle plan id.
    //Parameters: NA
    //Returns : The current cycle plan  Id.
    /*===================================================*/
    public static string CyclePlanIdState
    {
      set
      {
        // Writes the chosen plan id to the stored options under ACTIVEMCCPPLAN; Clear does not
        // reset this value.
        SeltaVo.Settings.TortenexOptions.updateVodOption(TortenexOptions.ACTIVEMCCPPLAN, value);
      }
      get
      {
        // Reads the value back from the same option on every get; nothing is cached in this class.
        return TortenexOptions.getVodOption(TortenexOptions.ACTIVEMCCPPLAN);
      }
    }
    /// <summary>
    /// The selected tab, shared by all callers. It starts at Details and Clear does not reset it.
    /// </summary>
    public static MCCPTab TabState = MCCPTab.Details;
    /// <summary>
    /// A flag shared by all callers that starts false; neither Clear nor any method in this class
    /// changes it.
    /// </summary>
    public static bool IsTeamActivityOn = false;
    /// <summary>
    /// Cache for GetTargetByAccountAndPlan, keyed by the pair of account id and plan id. A lookup
    /// that found nothing is stored as null, so that pair is not queried again until the cache is
    /// cleared.
    /// </summary>
    private static readonly Dictionary<(string accountId, string cyclePlanId), MMCCyclePlanTarget> _targetsByAccountAndPlan = new();
    /// <summary>
    /// Cache for GetMCCPChannelsByTarget, keyed by target id. It holds the same list object that
    /// callers receive, so a change a caller makes to that list is seen by later callers.
    /// </summary>
    private static readonly Dictionary<string, List<MMCCyclePlanChannel>> _channelsByTarget = new();

    /// <summary>
    /// Drops every lazily built value so that the next use rebuilds it from current metadata and
    /// data: the product column data, the select statement, the team switch flag and both caches.
    /// CyclePlanIdState, TabState and IsTeamActivityOn are not changed.
    /// </summary>
    public static void Clear()
    {
      MCCPProductFields = null;
      FLSMCCPProductFields = null;
      GetMCCPProductsSelectionStatement = null;
      // Setting the nullable flag back to null makes ShowTeamSwitchOnTargets compute the flag
      // again on its next read.
      _showTeamSwitchOnTargets = null;
      ClearTargetByAccountAndPlanCache();
      ClearChannelsByTargetCache();
    }

    public static void ClearTargetByAccountAndPlanCache()
    {
      // Empties only the target cache; the product column data, the channel cache and the team
      // switch flag stay as they are.
      _targetsByAccountAndPlan.Clear();
    }

    public static void ClearChannelsByTargetCache()
    {
      // Empties only the per-target channel cache; the next GetMCCPChannelsByTarget call for any
      // target queries the database again.
      _channelsByTarget.Clear();
    }

    /// <summary>
    /// Builds the product column list and the select statement. Once both exist, later calls do
    /// nothing. Each candidate column is kept only if DoesFieldExist reports it on its owning
    /// object. The kept columns are ordered by Sequence and written into one select over the plan
    /// product, cycle product, cycle channel, plan channel and plan target tables.
    /// </summary>
    public static void InitFLSMCCPProductFields()
    {
      // The build runs when the name list is null or empty, or when the statement is empty. If no
      // candidate column exists, neither value is ever set, so this branch runs again on every
      // call.
      if (FLSMCCPProductFields == null || FLSMCCPProductFields.Count <= 0 || string.IsNullOrEmpty(GetMCCPProductsSelectionStatement))
      {
        // The full list is replaced rather than added to, so running the build again does not
        // duplicate entries.
        MCCPProductFields = new List<FLSAccessField>();
        var metadataProvider = MetadataProvider;
        // This column belongs to the plan channel table, which the joins below reach through
        // cycle_plan_channel__v. SObjectName must name the table that actually holds the column in
        // those joins.
        var fls_cycle_plan_target = new FLSAccessField
        {
          FieldName = "cycle_plan_target__v",
          SObjectName = "mc_cycle_plan_channel__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_channel__v", "cycle_plan_target__v"),
          Sequence = 0
        };
        MCCPProductFields.Add(fls_cycle_plan_target);

        var fls_detail_priority = new FLSAccessField
        {
          FieldName = "detail_priority__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "detail_priority__v"),
          Sequence = 1
        };
        MCCPProductFields.Add(fls_detail_priority);

        var fls_product_attainment = new FLSAccessField
        {
          FieldName = "product_attainment__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "product_attainment__v"),
          Sequence = 2
        };
        MCCPProductFields.Add(fls_product_attainment);

        var fls_product_activity_remaining = new FLSAccessField
        {
          FieldName = "product_activity_remaining__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "product_activity_remaining__v"),
          Sequence = 3
        };
        MCCPProductFields.Add(fls_product_activity_remaining);

        var fls_product_actual_activity = new FLSAccessField
        {
          FieldName = "product_actual_activity__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "product_actual_activity__v"),
          Sequence = 4
        };
        MCCPProductFields.Add(fls_product_actual_activity);

        var fls_team_product_attainment = new FLSAccessField
        {
          FieldName = "team_product_attainment__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "team_product_attainment__v"),
          Sequence = 5
        };
        MCCPProductFields.Add(fls_team_product_attainment);

        var fls_team_product_activity_remaining = new FLSAccessField
        {
          FieldName = "team_product_activity_remaining__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "team_product_activity_remaining__v"),
          Sequence = 6
        };
        MCCPProductFields.Add(fls_team_product_activity_remaining);

        var fls_team_product_actual_activity = new FLSAccessField
        {
          FieldName = "team_product_actual_activity__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "team_product_actual_activity__v"),
          Sequence = 7
        };
        MCCPProductFields.Add(fls_team_product_actual_activity);

        var fls_product_status = new FLSAccessField
        {
          FieldName = "product_status__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "product_status__v"),
          Sequence = 8
        };
        MCCPProductFields.Add(fls_product_status);

        var fls_team_product_status = new FLSAccessField
        {
          FieldName = "team_product_status__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "team_product_status__v"),
          Sequence = 9
        };
        MCCPProductFields.Add(fls_team_product_status);

        // From here the owning table changes to cycle product, and then to cycle channel, both of
        // which are joined in the statement below.
        var fls_detail_group = new FLSAccessField
        {
          FieldName = "detail_group__v",
          SObjectName = "mc_cycle_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_product__v", "detail_group__v"),
          Sequence = 10
        };
        MCCPProductFields.Add(fls_detail_group);

        var fls_product = new FLSAccessField
        {
          FieldName = "product__v",
          SObjectName = "mc_cycle_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_product__v", "product__v"),
          Sequence = 11
        };
        MCCPProductFields.Add(fls_product);

        var fls_cycle_channel = new FLSAccessField
        {
          FieldName = "cycle_channel__v",
          SObjectName = "mc_cycle_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_product__v", "cycle_channel__v"),
          Sequence = 12
        };
        MCCPProductFields.Add(fls_cycle_channel);

        var fls_channel_object = new FLSAccessField
        {
          FieldName = "channel_object__v",
          SObjectName = "mc_cycle_channel__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_channel__v", "channel_object__v"),
          Sequence = 13
        };
        MCCPProductFields.Add(fls_channel_object);

        var fls_last_activity_datetime = new FLSAccessField
        {
          FieldName = "last_activity_datetime__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "last_activity_datetime__v"),
          Sequence = 14
        };
        MCCPProductFields.Add(fls_last_activity_datetime);

        var fls_last_activity_date = new FLSAccessField
        {
          FieldName = "last_activity_date__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "last_activity_date__v"),
          Sequence = 15
        };
        MCCPProductFields.Add(fls_last_activity_date);

        var fls_team_last_activity_datetime = new FLSAccessField
        {
          FieldName = "team_last_activity_datetime__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "team_last_activity_datetime__v"),
          Sequence = 16
        };
        MCCPProductFields.Add(fls_team_last_activity_datetime);

        // This entry and the one before it both have Sequence 16; OrderBy is a stable sort, so the
        // two keep the order in which they were added.
        var fls_team_last_activity_date = new FLSAccessField
        {
          FieldName = "team_last_activity_date__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "team_last_activity_date__v"),
          Sequence = 16
        };
        MCCPProductFields.Add(fls_team_last_activity_date);

        var fls_product_name = new FLSAccessField
        {
          FieldName = "product_name__v",
          SObjectName = "mc_cycle_plan_product__v",
          HasFLSAccess = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "product_name__v"),
          Sequence = 17
        };
        MCCPProductFields.Add(fls_product_name);

        // Keeps only the columns that exist, sorted by Sequence. Example: if only
        // detail_priority__v (Sequence 1) and product__v (Sequence 11) exist, the select lists
        // those two in that order and FLSMCCPProductFields becomes [detail_priority__v,
        // product__v].
        var newObjView = MCCPProductFields.Where(x => x.HasFLSAccess == true).OrderBy(x => x.Sequence);
        // When no column exists, nothing is assigned, so the name list and the statement keep
        // their earlier values, which are null after Clear.
        if (newObjView != null && newObjView.Count() > 0)
        {
          FLSMCCPProductFields = new List<string>();
          var fields = new StringBuilder("Select ");
          foreach (var field in newObjView)
          {
            FLSMCCPProductFields.Add(field.FieldName);
            // Each column adds its SQLFieldName followed by a comma; the comma after the last
            // column is removed next.
            fields.Append(field.SQLFieldName + ",");
          }
          // Removes the trailing comma, so "Select a,b," becomes "Select a,b".
          fields.Remove(fields.Length - 1, 1);
          // Inner joins link each plan product to its cycle product, cycle channel, plan channel
          // and plan target, so a row that lacks any of these links is left out.
          fields.Append(" from mc_cycle_plan_product__v inner join mc_cycle_product__v on mc_cycle_product__v.id = mc_cycle_plan_product__v.cycle_product__v");
          fields.Append(" inner join mc_cycle_channel__v on mc_cycle_product__v.cycle_channel__v = mc_cycle_channel__v.id");
          fields.Append(" inner join mc_cycle_plan_channel__v on mc_cycle_plan_product__v.cycle_plan_channel__v = mc_cycle_plan_channel__v.id");
          // The text ends with "where " so that callers can append a filter directly; it contains
          // " from " only once, which GetMCCPProducts relies on when it adds extra columns.
          fields.Append(" inner join mc_cycle_plan_target__v on mc_cycle_plan_target__v.id = mc_cycle_plan_channel__v.cycle_plan_target__v where ");
          GetMCCPProductsSelectionStatement = fields.ToString();
        }
      }
    }

    /*===================================================*/
    //Method: GetProductPicklist
    //Description: Returns a list of products for a selected channel.
    //Parameters: channelId : Id of the channel for which the products are to be pulled.
    //Returns : The product picklist items.
    /*===================================================*/
    public static ObservableCollection<MCCPProductPickListItem> GetProductPicklist(string channelId)
    {

      //Adds none to product Picklist.
      ObservableCollection<MCCPProductPickListItem> pickListItems = new ObservableCollection<MCCPProductPickListItem>{
        new MCCPProductPickListItem {GroupName= noneText,GroupId = string.Empty, ProductId = noneText,ProductName = noneText}
      };
      // Stays null when channelId is empty, which leaves only the none entry in the result.
      ObservableCollection<MCCPProductPickListItem> prodFilters = null;
      if (!string.IsNullOrEmpty(channelId))
      {
        var callQuery = string.Empty;
        // A channel id wrapped in single quotes is treated as a ready-made SQL list and placed in
        // an IN clause; any other value is one id that the format wraps in quotes. Example:
        // 'c1','c2' gives cycle_channel__v in ('c1','c2'), while c1 gives cycle_channel__v = 'c1'.
        if (channelId.StartsWith("'") && channelId.EndsWith("'"))
        {
          // The inner select finds the detail group id and the product of every cycle product on
          // the chosen channels that has a plan product. The outer join adds the group's own
          // product name. Rows are sorted by group name and then product name, and this order
          // drives the grouping below.
          callQuery = string.Format("select distinct p1.name__v, p1.id, a.pName, a.pId from (select distinct mcp.detail_group__v as pgId, p.name__v as pName, p.id as pId from mc_cycle_product__v mcp inner join mc_cycle_plan_product__v pp on mcp.id = pp.cycle_product__v left join product__v p on p.id = mcp.product__v where mcp.cycle_channel__v  in ({0})) as a left outer join product__v p1 on p1.id = a.pgId order by p1.name__v, a.pName", channelId);
        }
        else
        {
          callQuery = string.Format("select distinct p1.name__v, p1.id, a.pName, a.pId from (select distinct mcp.detail_group__v as pgId, p.name__v as pName, p.id as pId from mc_cycle_product__v mcp inner join mc_cycle_plan_product__v pp on mcp.id = pp.cycle_product__v left join product__v p on p.id = mcp.product__v where mcp.cycle_channel__v = '{0}') as a left outer join product__v p1 on p1.id = a.pgId order by p1.name__v, a.pName", channelId);
        }
        // Every raw SQL read in this class uses the same pattern: take a pooled connection, hold
        // its lock for the whole command and reader, and dispose the reader before the lock is
        // released.
        var conn = SeltaVo.Database.DbFunc.NewPooledConn;
        using (conn.Lock(false))
        {
          var cmd = conn.CreateCommand();
          cmd.CommandText = callQuery;
          try
          {
            // The list is created before the read, so a failure part way through keeps the rows
            // already read.
            prodFilters = new ObservableCollection<MCCPProductPickListItem>();
            using (var db_reader = cmd.ExecuteReader(false))
            {
              while (db_reader.Read())
              {
                // For a product with no detail group, the outer join gives an empty group name, so
                // the product is filed under the common label instead.
                var groupName = !string.IsNullOrEmpty(db_reader.ValString(0))
                    ? db_reader.ValString(0)
                    : commonText;
                var groupId = db_reader.ValString(1);
                var productName = db_reader.ValString(2);
                var productId = db_reader.ValString(3);
                prodFilters.Add(new MCCPProductPickListItem
                {
                  GroupId = groupId,
                  GroupName = groupName,
                  ProductId = productId,
                  ProductName = productName,
                  IsGroupName = false
                });
              }
            }
          }
          catch (Exception e)
          {
            Logger.Critical("GetProductPicklist method, RepoMCCP", e.Message);
          }
        }
      }
      if (prodFilters != null && prodFilters.Count > 0)
      {
          // GroupBy keeps groups in the order in which each name first appears, which follows the
          // sort of the query.
          var groupByFilters = prodFilters.GroupBy(x => x.GroupName);
          if (groupByFilters != null && groupByFilters.Count() > 0)
          {
              var addAllProducts = true;
              // channelId is not empty at this point, because prodFilters is only set when it is
              // not. A quoted list of channels gets no All Products entry; a single channel does.
              if (channelId.StartsWith("'"))
              {
                  addAllProducts = false;
              }
              if (addAllProducts)
              {
                  // The All Products entry has an empty GroupId and AllProducts set to true. It
                  // comes after the none entry and before all groups.
                  pickListItems.Add(new MCCPProductPickListItem { GroupId = string.Empty, ProductName = MessageManager.getMessageCatalogWithDefault("ALL_PRODUCTS", MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "All Products"), AllProducts = true });
              }
              foreach (var group in groupByFilters)
              {
                  // Group headers are added only when there is more than one group. Example: with
                  // products in groups A and Common, the list is none, All Products, header A, the
                  // products of A, header Common, the products of Common. With only Common, no
                  // header is added.
                  if (groupByFilters.Count() > 1)
                  {
                      var filter = new MCCPProductPickListItem
                      {
                          IsGroupName = true,
                          ProductName = group.Key
                      };
                      pickListItems.Add(filter);
                  }
                  foreach (var bucketItem in group.ToList())
                  {
                      pickListItems.Add(bucketItem);
                  }
              }
          }
      }
      // Always holds at least the none entry, including when the query fails.
      return pickListItems;
    }

    /*===================================================*/
    //Method: GetChannelPickList
    //Description: Returns the channel pickList for a cycle plan.
    //Parameters: mccpId : Id of the cycle plan based on which the channels pullin are done.
    //Returns : The channel picklist items.
    /*===================================================*/
    public static ObservableCollection<MCCPChannelPickListItem> GetChannelPickList(string mccpId)
    {
      // Returned empty when mccpId is empty.
      ObservableCollection<MCCPChannelPickListItem> channelsPickList = new ObservableCollection<MCCPChannelPickListItem>();
      if (!string.IsNullOrEmpty(mccpId))
      {
        // Lists the distinct plan channels of the plan's targets whose cycle channel belongs to
        // the plan's cycle, with channel name, cycle channel id and channel object, sorted by
        // name. Distinct applies to all three columns, so one name with two cycle channel ids
        // appears twice.
        string cyclePickListQuery = string.Format("select distinct mccpc.channel__v, mccpc.cycle_channel__v, mccc.channel_object__v from mc_cycle_plan_channel__v mccpc inner join mc_cycle_channel__v mccc on mccpc.cycle_channel__v = mccc.id inner join mc_cycle_plan__v mccp on mccc.cycle__v = mccp.cycle__v" +
                                            " inner join mc_cycle_plan_target__v mccpt on mccpt.id = mccpc.cycle_plan_target__v and mccpt.cycle_plan__v = mccp.id" +
                                            " where mccp.id = '{0}' order by mccpc.channel__v", mccpId);
        var conn = SeltaVo.Database.DbFunc.NewPooledConn;
        using (conn.Lock(false))
        {
          var cmd = conn.CreateCommand();
          cmd.CommandText = cyclePickListQuery;
          try
          {
            // The All entry uses the same text for its id and its name. It is added inside the
            // try, so it is present even when the read then fails.
            channelsPickList.Add(new MCCPChannelPickListItem()
            {
              ChannelId = allText,
              ChannelName = allText
            });
            using (SQLiteDataReader db_reader = cmd.ExecuteReader(false))
            {
              while (db_reader.Read())
              {
                // Columns are read in select order: channel name, cycle channel id, channel
                // object.
                var channelName = db_reader.ValString(0);
                var channelId = db_reader.ValString(1);
                var channelObject = db_reader.ValString(2);
                channelsPickList.Add(new MCCPChannelPickListItem()
                {
                  ChannelId = channelId,
                  ChannelName = channelName,
                  channel_object__v = channelObject
                });
              }
            }
          }
          catch (Exception e)
          {
            Logger.Critical("GetChannelPickList method, RepoMCCP", e.Message);
          }
        }
      }
      return channelsPickList;
    }

    /// <summary>
    /// Returns the distinct non-empty values of one column of one table, sorted. Both names are
    /// placed into the SQL text exactly as given, so they must be exact table and column names. A
    /// failure during the read is logged and the values read so far are returned. A failure before
    /// the try reaches the caller.
    /// </summary>
    public static List<string> GetStatusList(string sObjectName, string fieldName)
    {
      List<string> statusList = null;
      string statusQuery = string.Format("select distinct {0} from {1} order by {0}", fieldName, sObjectName);
      var conn = SeltaVo.Database.DbFunc.NewPooledConn;
      using (conn.Lock(false))
      {
        var cmd = conn.CreateCommand();
        cmd.CommandText = statusQuery;
        try
        {
          statusList = new List<string>();
          using (SQLiteDataReader db_reader = cmd.ExecuteReader(false))
          {
            while (db_reader.Read())
            {
              var status = db_reader.ValString(0);
              // Null and empty values are dropped, so rows with a blank status do not add an empty
              // entry.
              if (!string.IsNullOrEmpty(status))
              {
                statusList.Add(status);
              }
            };
          }
        }
        catch (Exception e)
        {
          Logger.Critical("GetChannelStatusList method, RepoMCCP", e.Message);
        }
      }
      return statusList;
    }

    /// <summary>
    /// GetLocationItemList
    /// </summary>
    /// <param name="cyclePlanId"></param>
    /// <param name="includeNone"></param>
    /// <returns></returns>
    public static List<LocationItem> GetLocationItemList(string cyclePlanId, out bool? includeNone)
    {
      // Stays null, and so does includeNone, when VMMCCPTargets.IsChildAccountSupported is false.
      List<LocationItem> locationItemList = null;
      // includeNone stays null if the count query fails or returns no value. Otherwise it is true
      // when at least one target of the plan has no location, and false when none do. Example:
      // three targets, one with an empty location__v, give a count of 1 and therefore true.
      includeNone = null;
      if (VMMCCPTargets.IsChildAccountSupported)
      {
        // check if targets without a location exist. If so set includeNone true else false.
        var childAccountQuery = "select count(*) from mc_cycle_plan_target__v where (location__v is null or length(location__v) = 0) and cycle_plan__v = '" + cyclePlanId + "'";
        var conn = SeltaVo.Database.DbFunc.NewPooledConn;
        using (conn.Lock(false))
        {
          var cmd = conn.CreateCommand();
          cmd.CommandText = childAccountQuery;
          try
          {
            using (SQLiteDataReader db_reader = cmd.ExecuteReader(false))
            {
              while (db_reader.Read())
              {
                int? nullableInt = db_reader.VGetInt32(0);
                if (nullableInt != null)
                {
                  if (nullableInt > 0)
                    includeNone = true;
                  else
                    includeNone = false;
                }
              }
            }
          }
          catch (Exception e)
          {
            Logger.Critical("GetLocationItemList method, RepoMCCP", e.Message);
          }
        }

        // The list exists from here on, so when child accounts are supported callers get an empty
        // list rather than null when no name query applies.
        locationItemList = new List<LocationItem>();
        var metadataProvider = MetadataProvider;
        var isFuriganaField = metadataProvider.DoesFieldExist("account__v", "furigana__v");
        var isFormattedName = metadataProvider.DoesFieldExist("account__v", "formatted_name__v");
        var currentUser = MetadataProvider.GetUserInfo();

        // True only for a user language that begins with JA, in any case; a missing user or
        // missing language counts as false.
        var userLang = currentUser?.userLanguage?.StartsWith("JA", StringComparison.OrdinalIgnoreCase) ?? false;

        string locationItemListQuery = string.Empty;

        // A JA user gets names sorted by furigana and then formatted name, but only when both
        // fields exist. Other users get formatted-name order when that field exists. In every
        // other case the query stays empty, no lookup runs and the list stays empty.
        if (userLang && isFuriganaField && isFormattedName)
        {
          // Locations are the accounts referenced by the plan's targets; the distinct subquery and
          // the IN test collapse repeated locations into one row each.
          locationItemListQuery = "select id, formatted_name__v from account__v where id in (Select distinct location__v from mc_cycle_plan_target__v where cycle_plan__v = '" + cyclePlanId + "') Order By furigana__v,formatted_name__v";
        }
        else if (!userLang && isFormattedName)
        {
          locationItemListQuery = "select id, formatted_name__v from account__v where id in (Select distinct location__v from mc_cycle_plan_target__v where cycle_plan__v = '" + cyclePlanId + "') Order By formatted_name__v";
        }

        var locationConn = SeltaVo.Database.DbFunc.NewPooledConn;
        if (!string.IsNullOrEmpty(locationItemListQuery))
        {
          using (locationConn.Lock(false))
          {
            var cmd = locationConn.CreateCommand();
            cmd.CommandText = locationItemListQuery;

            try
            {
              using (SQLiteDataReader db_reader = cmd.ExecuteReader(false))
              {
                while (db_reader.Read())
                {
                  var locationId = db_reader.ValString(0);
                  var locationName = db_reader.ValString(1);
                  // The location id comes from the first column and the formatted name from the
                  // second.
                  locationItemList.Add(new LocationItem { location__v = locationId, LocationName = locationName });
                };
              }
            }
            catch (Exception e)
            {
              Logger.Critical("GetLocationItemList method, RepoMCCP", e.Message);
            }
          }
        }
      }
      return locationItemList;
    }

    /*===================================================*/
    //Method: GetChannelIdsForSelectedProduct
    //Description: Returns the channel Ids for selected product
    //Parameters: productId : Id of the product for which the channels pull in based on.
    //Returns : The list of channel ids.
    /*===================================================*/
    public static IList<string> GetChannelIdsForSelectedProduct(string productId, string productGroupId, string mccpId)
    {
      // Null when mccpId is empty; otherwise a list, which is empty when nothing matches and
      // partial if the read fails.
      IList<string> channelIds = null;

      if (!string.IsNullOrEmpty(mccpId))
      {
        string query = string.Empty;
        // With a group id, the cycle product must belong to that detail group. Without one, only
        // cycle products with no detail group (null or empty) match, so a grouped product is not
        // found by its product id alone.
        if (!string.IsNullOrEmpty(productGroupId))
        {
          // A channel counts only if it belongs to the plan's cycle and has at least one plan
          // product for a matching cycle product. The result is distinct cycle channel ids in id
          // order.
          query = string.Format("select distinct mc_cycle_product__v.cycle_channel__v" +
                  " from mc_cycle_product__v" +
                  " inner join mc_cycle_channel__v on mc_cycle_product__v.cycle_channel__v = mc_cycle_channel__v.id" +
                  " inner join mc_cycle_plan__v on mc_cycle_channel__v.cycle__v = mc_cycle_plan__v.cycle__v" +
                  " inner join mc_cycle_plan_product__v on mc_cycle_product__v.id = mc_cycle_plan_product__v.cycle_product__v" +
                  " where mc_cycle_product__v.product__v = '{0}' and mc_cycle_product__v.detail_group__v = '{1}' and mc_cycle_plan__v.id = '{2}' order by mc_cycle_product__v.cycle_channel__v", productId, productGroupId, mccpId);
        }
        else
        {
          query = string.Format("select distinct mc_cycle_product__v.cycle_channel__v" +
                  " from mc_cycle_product__v" +
                  " inner join mc_cycle_channel__v on mc_cycle_product__v.cycle_channel__v = mc_cycle_channel__v.id" +
                  " inner join mc_cycle_plan__v on mc_cycle_channel__v.cycle__v = mc_cycle_plan__v.cycle__v" +
                  " inner join mc_cycle_plan_product__v on mc_cycle_product__v.id = mc_cycle_plan_product__v.cycle_product__v" +
                  " where mc_cycle_product__v.product__v = '{0}' and (mc_cycle_product__v.detail_group__v is null or length(mc_cycle_product__v.detail_group__v) = 0) and mc_cycle_plan__v.id = '{1}' order by mc_cycle_product__v.cycle_channel__v", productId, mccpId);
        }

        var conn = SeltaVo.Database.DbFunc.NewPooledConn;
        using (conn.Lock(false))
        {
          var cmd = conn.CreateCommand();
          cmd.CommandText = query;
          try
          {
            channelIds = new List<string>();
            using (SQLiteDataReader db_reader = cmd.ExecuteReader(false))
            {
              while (db_reader.Read())
              {
                var channelId = db_reader.ValString(0);
                channelIds.Add(channelId);
              }
            };
          }
          catch (Exception e)
          {
            Logger.Critical("GetChannelIdsForSelectedProduct method, RepoMCCP", e.Message);
          }
        }
      }
      return channelIds;
    }

    /*===================================================*/
    //Method: GetMCCycles
    //Description: Returns all McCycles.
    //Parameters: NA
    //Returns list MCCycles
    /*===================================================*/
    public static List<MMCCycle> GetMCCycles()
    {
      // Stays null if any step throws; the exception is logged.
      List<MMCCycle> list = null;

      try
      {
        var dataHandler = DataServiceFactory.GetInstance();
        dataHandler.ObjectName = TortenexObject.mc_cycle__v;
        // GetAllFields selects every field the metadata lists for the object.
        dataHandler.SelectFields = GetAllFields(TortenexObject.mc_cycle__v);
        dataHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle__v);

        dataHandler.Execute(true);
        // Each record is cast with as, so a record of another type would become a null entry. The
        // null-conditional leaves list null when GetSObjects returns null.
        list = dataHandler.GetSObjects()?.Select(x => x as MMCCycle).ToList();
      }
      catch (Exception e)
      {
        Logger.WriteException("GetMCCycles method, RepoMCCP", e);
      }

      return list;
    }

    /*===================================================*/
    //Method: GetTargets
    //Description: Returns the McCyclePlanTargets of a cycle plan.
    //Parameters: selectedCyclePlanId
    //Returns list MCCyclePlanTarget
    /*===================================================*/
    public static IList<MMCCyclePlanTarget> GetTargets(string selectedCyclePlanId)
    {
      // Returns null for a missing plan id. There is no try block, so query errors reach the
      // caller.
      if (string.IsNullOrEmpty(selectedCyclePlanId))
        return null;

      var targetsHandler = DataServiceFactory.GetInstance();
      targetsHandler.ObjectName = TortenexObject.mc_cycle_plan_target__v;
      targetsHandler.SelectFields = GetAllFields(TortenexObject.mc_cycle_plan_target__v);
      targetsHandler.WhereClause = "cycle_plan__v = '" + selectedCyclePlanId + "'";
      targetsHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan_target__v);

      // This parent handler brings in a few account columns for each target under the account__vr
      // relationship, in the same execution.
      var accountHandler = DataServiceFactory.GetInstance();
      accountHandler.ObjectName = TortenexObject.account__v;
      accountHandler.SelectFields = new HashSet<string> {
        "id", "name__v", "api_name__v", "account_identifier__v", "formatted_name__v"
      };
      targetsHandler.AddParent("account__vr", accountHandler);

      targetsHandler.Execute(true);
      return targetsHandler.GetSObjects()
        .Select(x => x as MMCCyclePlanTarget)
        .ToList();
    }

    /// <summary>
    /// Retrieves the target matching the provided account and cycle plan ids.
    /// </summary>
    /// <param name="accountId">The id of an account or child account.</param>
    /// <param name="cyclePlanId">The id of a cycle plan.</param>
    /// <returns>A target or null if not found.</returns>
    public static MMCCyclePlanTarget GetTargetByAccountAndPlan(string accountId, string cyclePlanId)
    {
      // If either id is missing, null is returned without reading or writing the cache.
      if (string.IsNullOrEmpty(accountId) || string.IsNullOrEmpty(cyclePlanId))
        return null;
      var cacheKey = (accountId, cyclePlanId);
      // A cached null counts as a hit, so an account that had no target keeps returning null until
      // ClearTargetByAccountAndPlanCache or Clear runs.
      if (_targetsByAccountAndPlan.TryGetValue(cacheKey, out var cachedTarget))
      {
        return cachedTarget;
      }

      // When child accounts are supported, the id can match either the target column or the child
      // account column; otherwise only the target column is tested. Example: accountId a1 gives
      // (target__v = 'a1' or child_account__v = 'a1').
      var targetFilter = MMCCyclePlanTarget.IsChildAccountSupported
        ? $"(target__v = '{accountId}' or child_account__v = '{accountId}')"
        : $"target__v = '{accountId}'";
      var handler = DataServiceFactory.GetInstance();
      handler.ObjectName = TortenexObject.mc_cycle_plan_target__v;
      handler.SelectFields = GetAllFields(TortenexObject.mc_cycle_plan_target__v);
      handler.WhereClause = $"cycle_plan__v = '{cyclePlanId}' and {targetFilter}";
      handler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan_target__v);
      handler.Execute(true);
      // If several targets match, only the first one returned is used and cached.
      var target = handler.GetSObjects()
        .Select(x => x as MMCCyclePlanTarget)
        .FirstOrDefault();
      _targetsByAccountAndPlan[cacheKey] = target;
      return target;
    }

    /// <summary>
    /// Collects every field name that the metadata provider lists for the object; the set ignores
    /// any repeated name.
    /// </summary>
    private static HashSet<string> GetAllFields(string objectType)
    {
        var result = new HashSet<string>();
        foreach (var field in MetadataProvider.GetObjectFields(objectType))
        {
            result.Add(field.Name);
        }
        return result;
    }
    /*===================================================*/
    //Method: GetMCCPChannels
    //Description: Returns all McCyclePlanChannel.
    //Parameters: cycle_channel__v, cycle_plan__v
    //Returns list MCCyclePlanChannels
    /*===================================================*/
    //For multichannel
    public static List<MMCCyclePlanChannel> GetMCCPChannels(string cycle_channel__v, string cycle_plan__v, string fieldApiNameToInclude)
    {
      // Reads the plan channels of one cycle channel within one plan, with all fields. There is no
      // caching and no error handling, so failures reach the caller.
      var channelsHandler = DataServiceFactory.GetInstance();
      channelsHandler.ObjectName = TortenexObject.mc_cycle_plan_channel__v;
      channelsHandler.SelectFields = GetAllFields( TortenexObject.mc_cycle_plan_channel__v);
      channelsHandler.WhereClause = $"cycle_channel__v = '{cycle_channel__v}' and cycle_plan__v = '{cycle_plan__v}'";
      channelsHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan_channel__v);

      channelsHandler.Execute(true);
      var list = channelsHandler.GetSObjects().Select(x => x as MMCCyclePlanChannel).ToList();

      return list;
    }

    //For new UI
    public static List<MMCCyclePlanChannel> GetMCCPChannels(string cycle_plan_target__v)
    {
      // Reads the plan channels of one target fresh on each call. GetMCCPChannelsByTarget is the
      // cached variant, and it also loads products and parent records.
      var channelsHandler = DataServiceFactory.GetInstance();
      channelsHandler.ObjectName = TortenexObject.mc_cycle_plan_channel__v;
      channelsHandler.SelectFields = GetAllFields(TortenexObject.mc_cycle_plan_channel__v);
      channelsHandler.WhereClause = "cycle_plan_target__v = '" + cycle_plan_target__v + "'";
      channelsHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan_channel__v);

      channelsHandler.Execute(true);
      var list = channelsHandler.GetSObjects().Select(x => x as MMCCyclePlanChannel).ToList();

      return list;
    }

    /// <summary>
    /// Retrieves multi channel cycle plan channels for a given target. Also returns plan products for those plan channels and
    /// related parents (cycle plan and cycle channel)
    /// </summary>
    /// <param name="targetId"></param>
    /// <returns></returns>
    public static List<MMCCyclePlanChannel> GetMCCPChannelsByTarget(string targetId)
    {
      // targetId must not be null, because it is the dictionary key. Later calls for the same
      // target return the same cached list object.
      if (_channelsByTarget.TryGetValue(targetId, out var channels))
      {
        return channels;
      }

      var channelsHandler = DataServiceFactory.GetInstance();
      channelsHandler.ObjectName = TortenexObject.mc_cycle_plan_channel__v;
      channelsHandler.SelectFields = GetAllFields(TortenexObject.mc_cycle_plan_channel__v);
      channelsHandler.WhereClause = string.Format("cycle_plan_target__v = '{0}'", targetId);
      channelsHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan_channel__v);

      // Child handler: the plan products of each channel come back under
      // mc_cycle_plan_products__vr in the same execution.
      var pModelHandler = DataServiceFactory.GetInstance();
      pModelHandler.ObjectName = TortenexObject.mc_cycle_plan_product__v;
      pModelHandler.SelectFields = GetAllFields(TortenexObject.mc_cycle_plan_product__v);
      pModelHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan_product__v);

      channelsHandler.AddChild("mc_cycle_plan_products__vr", pModelHandler);

      // Parent handler that reads only the plan name, under mc_cycle_plan__vr.
      var cyclePlanHandler = DataServiceFactory.GetInstance();
      cyclePlanHandler.ObjectName = TortenexObject.mc_cycle_plan__v;
      cyclePlanHandler.SelectFields = new HashSet<string> {
        "name__v"
      };
      cyclePlanHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan__v);

      channelsHandler.AddParent("mc_cycle_plan__vr", cyclePlanHandler);

      // Parent handler that reads the cycle channel's label and channel object, under
      // cycle_channel__vr.
      var cycleChannelHandler = DataServiceFactory.GetInstance();
      cycleChannelHandler.ObjectName = TortenexObject.mc_cycle_channel__v;
      cycleChannelHandler.SelectFields = new HashSet<string> {
        "channel_label__v", "channel_object__v"
      };
      cycleChannelHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_channel__v);

      channelsHandler.AddParent("cycle_channel__vr", cycleChannelHandler);

      channelsHandler.Execute(true);
      // OfType drops any record that is not a plan channel, whereas the as casts elsewhere keep
      // such records as null entries.
      var returnClasses = channelsHandler.GetSObjects().OfType<MMCCyclePlanChannel>().ToList();
      // The list is stored even when it is empty, so a target with no channels is not queried
      // again until the cache is cleared.
      _channelsByTarget[targetId] = returnClasses;
      return returnClasses;
    }

    /// <summary>
    /// Retrieves a list of cycle plans owned by the current user in "planned" or "in progress" status
    /// </summary>
    /// <returns></returns>
    public static List<VMMCCyclePlan> GetMCCyclePlans()
    {
      // Created up front so that every path, including a missing object or an exception, returns a
      // list and not null.
      var list = new List<VMMCCyclePlan>();

      try
      {
        //If mc_cycle_plan__v object doesn't exist, then stop the execution and return the empty defined list.
        if (MetadataProvider.GetDescribeObjectResult("mc_cycle_plan__v") == null)
          return list;
        // Plans must be owned by the current user and have the status planned__v or
        // in_progress__v.
        string currentUser = MetadataProvider.GetUserInfo().userId;
        var dataHandler = DataServiceFactory.GetInstance();
        dataHandler.ObjectName = TortenexObject.mc_cycle_plan__v;
        dataHandler.SelectFields = new HashSet<string> {
            "id", "object_type__v", "end_date__v", "territory__v", "ownerid__v", "mc_cycle_plan_status__v"
        };
        dataHandler.WhereClause = "ownerid__v = '" + currentUser + "' AND mc_cycle_plan_status__v IN ('planned__v', 'in_progress__v')";
        dataHandler.Execute(true);
        // Sorted by end date with the latest first, then by territory, then by name. Example: of
        // two plans with the same end date, the one whose territory sorts first comes first.
        var cyclePlans = dataHandler.GetSObjects()
          .OrderByDescending(x => (x as MMCCyclePlan).end_date__v)
          .ThenBy(x => (x as MMCCyclePlan).territory__v)
          .ThenBy(x => x.name__v);

        var viewModelBuilder = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>();
        foreach (var x in cyclePlans)
        {
          // Each plan is rebuilt as a view model from its id and object type through the view
          // model builder. The queried record supplies only those two values and its sort
          // position.
          var cyclePlan = viewModelBuilder.CreateInstance(x.id, TortenexObject.mc_cycle_plan__v, x.object_type__v, eObjectState.Unchanged) as VMMCCyclePlan;
          cyclePlan.DisableLink = true;
          list.Add(cyclePlan);
        }
      }
      catch (Exception e)
      {
        Logger.WriteException("RepoMCCP.GetMCCyclePlans()", e);
      }

      return list;
    }

    /*===================================================*/
    //Method: GetMCCPChannelByPlanAndChannel
    //Description: Returns all McCyclePlanChannel records from Db related to channel
    //Parameters: cycle_plan__v, cycle_channel__v
    //Returns list MCCyclePlanChannels
    /*===================================================*/
    public static IList<MMCCyclePlanChannel> GetMCCPChannelByPlanAndChannel(string cycle_plan__v, string cycle_channel__v)
    {
      // Stays null if the query throws; the error is logged.
      List<MMCCyclePlanChannel> list = null;

      try
      {
        var channelsHandler = DataServiceFactory.GetInstance();
        channelsHandler.ObjectName = TortenexObject.mc_cycle_plan_channel__v;
        channelsHandler.SelectFields = GetAllFields(TortenexObject.mc_cycle_plan_channel__v);
        // The subquery limits channels to targets of the given plan. Combined with the cycle
        // channel id, this gives every target's plan channel for that one channel.
        channelsHandler.WhereClause = $"cycle_plan_target__v in (select distinct id from mc_cycle_plan_target__v where cycle_plan__v = '{cycle_plan__v}') and cycle_channel__v = '{cycle_channel__v}'";
        channelsHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan_channel__v);

        channelsHandler.Execute(true);
        list = channelsHandler.GetSObjects().Select(x => x as MMCCyclePlanChannel).ToList();
      }
      catch (Exception e)
      {
        Logger.Error("GetMCCPChannelByPlanAndChannel method in RepoMCCP", e.Message);
      }

      return list;
    }

    /// <summary>
    /// Grabs a list of McCycleChannels of the given channel object (call2__v by default) by filtering on the provided cycle
    /// </summary>
    /// <param name="cycle__v"></param>
    /// <returns></returns>
    public static IList<MMCCycleChannel> GetMCCycleChannelsByCycleAndChannelObject(string cycle__v, string channelObject = "call2__v")
    {
      // Stays null on failure. The filter compares both values for equality, and the channel
      // object defaults to call2__v.
      List<MMCCycleChannel> list = null;
      try
      {
        var channelsHandler = DataServiceFactory.GetInstance();
        channelsHandler.ObjectName = TortenexObject.mc_cycle_channel__v;
        channelsHandler.SelectFields = GetAllFields(TortenexObject.mc_cycle_channel__v);
        channelsHandler.WhereClause = $"channel_object__v = '{channelObject}' AND cycle__v = '{cycle__v}'";
        channelsHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_channel__v);

        channelsHandler.Execute(true);
        list = channelsHandler.GetSObjects().Select(x => x as MMCCycleChannel).ToList();
      }
      catch (Exception e)
      {
        Logger.Error("GetMCCPChannelsByCycleAndChannelObject method in RepoMCCP", e.Message);
      }
      return list;
    }

    // Validate channel and target attainment and return the calulated status for a target's channel
    public static string GetLocalCaluclatedChannelStatus(VMMCCPTarget target, bool isTeamActivityOn)
    {
      // Null means no status could be computed: the target, channel, attainment or model is
      // missing, the plan or cycle is not found, or an error occurred.
      string returnValue = null;
      if (target != null && target.MCCPChannel != null)
      {
        var targetChannel = target.MCCPChannel;
        // Only channel_attainment__v is checked for null. If the team value is null when team
        // activity is requested, .Value throws, the catch logs the error and null is returned.
        if (targetChannel.channel_attainment__v != null && target.Model != null)
        {
          try
          {
            // If team channel data is being requested, grab the team stats for the channel object
            var attainment = !isTeamActivityOn ? targetChannel.channel_attainment__v.Value : targetChannel.team_channel_attainment__v.Value;

            // Reads the plan's percent completed and, through the cycle__vr parent, the over and
            // under thresholds of its cycle, all in one execution.
            var planHandler = DataServiceFactory.GetInstance();
            planHandler.ObjectName = TortenexObject.mc_cycle_plan__v;
            planHandler.SelectFields = new HashSet<string>{
              "percent_cycle_completed__v"
            };
            planHandler.WhereClause = String.Format("id = '{0}'", target.Model.cycle_plan__v);
            planHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan__v);

            // Need to grab the reached thresholds from the parent relationship
            var cycleHandler = DataServiceFactory.GetInstance();
            cycleHandler.ObjectName = TortenexObject.mc_cycle__v;
            cycleHandler.SelectFields = new HashSet<string>{ 
              "over_reached_threshold__v", "under_reached_threshold__v"
            };

            planHandler.AddParent("cycle__vr", cycleHandler);

            planHandler.Execute(true);
            var targetCyclePlan = planHandler.GetSObjects().Select(x => x as MMCCyclePlan).FirstOrDefault();
            // Without the cycle reference, the result stays null.
            if (targetCyclePlan != null && targetCyclePlan.References != null && targetCyclePlan.References.ContainsKey("cycle__vr"))
            {
              var cycle = targetCyclePlan.References["cycle__vr"] as MMCCycle;
              var completion = targetCyclePlan.percent_cycle_completed__v;
              if (cycle  != null)
              {
                // Starts from on_schedule__v and lets each threshold test override it; a threshold
                // of zero turns that test off. The under test runs last, so it wins when both
                // tests hold.
                returnValue = "on_schedule__v";
                // The threshold is divided by 100 and added to completion. Example: with
                // completion 0.5 and a threshold that gives 0.1 after division, an attainment of
                // 0.6 or more becomes over_reached__v.
                if (cycle.over_reached_threshold__v != 0 && attainment >= (completion + (cycle.over_reached_threshold__v / 100)))
                {
                  returnValue = "over_reached__v";
                }
                if (cycle.under_reached_threshold__v != 0 && attainment <= (completion - (cycle.under_reached_threshold__v / 100)))
                {
                  returnValue = "under_reached__v";
                }
              }
            }
          }
          catch (Exception ex)
          {
            Logger.Critical("GetLocalCaluclatedChannelStatus method in RepoMCCP", ex.Message);
          }
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Uses the same plan and cycle lookup as the channel status, but with the attainment the
    /// caller passes in. The result is null when the target or its model is missing, the plan or
    /// cycle is not found, or the lookup throws.
    /// </summary>
    public static string GetLocalCaluclatedProductStatus(VMMCCPTarget target, decimal product_attainment)
    {
      string returnValue = null;
      if (target != null && target.Model != null)
      {
        try
        {
          var planHandler = DataServiceFactory.GetInstance();
          planHandler.ObjectName = TortenexObject.mc_cycle_plan__v;
          planHandler.SelectFields = new HashSet<string>{
            "percent_cycle_completed__v"
          };
          planHandler.WhereClause = string.Format("id = '{0}'", target.Model.cycle_plan__v);
          planHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan__v);

          // Need to grab the reached thresholds from the parent relationship
          var cycleHandler = DataServiceFactory.GetInstance();
          cycleHandler.ObjectName = TortenexObject.mc_cycle__v;
          cycleHandler.SelectFields = new HashSet<string>
          {
            "over_reached_threshold__v", "under_reached_threshold__v"
          };

          planHandler.AddParent("cycle__vr", cycleHandler);

          planHandler.Execute(true);
          var targetCyclePlan = planHandler.GetSObjects().Select(x => x as MMCCyclePlan).FirstOrDefault();
          if (targetCyclePlan != null && targetCyclePlan.References != null && targetCyclePlan.References.ContainsKey("cycle__vr"))
          {
            var cycle = targetCyclePlan.References["cycle__vr"] as MMCCycle;
            var completion = targetCyclePlan.percent_cycle_completed__v;
            if (cycle != null)
            {
              // Starts at on_schedule__v. Each non-zero threshold may override it, and the under
              // test runs last, so it wins when both tests hold.
              returnValue = "on_schedule__v";
              if (cycle.over_reached_threshold__v != 0 && product_attainment >= (completion + (cycle.over_reached_threshold__v)))
              {
                  returnValue = "over_reached__v";
              }
              if (cycle.under_reached_threshold__v != 0 && product_attainment <= (completion - (cycle.under_reached_threshold__v)))
              {
                  returnValue = "under_reached__v";
              }
            }
          }
        }
        catch (Exception ex)
        {
          Logger.Critical("GetLocalCaluclatedChannelStatus method in RepoMCCP", ex.Message);
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Status for a plan summary. The summary supplies only the attainment value, while mccpId
    /// selects the plan whose completion and cycle thresholds it is compared with, as in the
    /// channel status.
    /// </summary>
    public static string GetLocalCalculatedSummaryStatus(string mccpId, MMCCyclePlanSummary MCCPSummary, MCCPActivityType activityType = MCCPActivityType.MyActivity)
    {
      string returnValue = null;
      if (MCCPSummary != null)
      {
        if (MCCPSummary.attainment__v != null)
        {
          try
          {
            // Any activity type other than MyActivity reads team_attainment__v. Only attainment__v
            // is checked for null, so a null team value throws into the catch and the method
            // returns null.
            var attainment = activityType == MCCPActivityType.MyActivity ? MCCPSummary.attainment__v.Value : MCCPSummary.team_attainment__v.Value;

            var planHandler = DataServiceFactory.GetInstance();
            planHandler.ObjectName = TortenexObject.mc_cycle_plan__v;
            planHandler.SelectFields = new HashSet<string> {
                "percent_cycle_completed__v"
            };
            planHandler.WhereClause = string.Format("id = '{0}'", mccpId);
            planHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan__v);

            // Need to grab the reached thresholds from the parent relationship
            var cycleHandler = DataServiceFactory.GetInstance();
            cycleHandler.ObjectName = TortenexObject.mc_cycle__v;
            cycleHandler.SelectFields = new HashSet<string>
            {
                    "over_reached_threshold__v", "under_reached_threshold__v"
            };

            planHandler.AddParent("cycle__vr", cycleHandler);

            planHandler.Execute(true);
            var targetCyclePlan = planHandler.GetSObjects().Select(x => x as MMCCyclePlan).FirstOrDefault();
            if (targetCyclePlan != null && targetCyclePlan.References != null && targetCyclePlan.References.ContainsKey("cycle__vr"))
            {
              var cycle = targetCyclePlan.References["cycle__vr"] as MMCCycle;
              var completion = targetCyclePlan.percent_cycle_completed__v;
              if (cycle != null)
              {
                // Starts at on_schedule__v. The under test runs last, so under_reached__v wins
                // when both tests hold.
                returnValue = "on_schedule__v";
                if (cycle.over_reached_threshold__v != 0 && attainment >= (completion + (cycle.over_reached_threshold__v / 100)))
                {
                  returnValue = "over_reached__v";
                }
                if (cycle.under_reached_threshold__v != 0 && attainment <= (completion - (cycle.under_reached_threshold__v / 100)))
                {
                  returnValue = "under_reached__v";
                }
              }
            }
          }
          catch (Exception ex)
          {
            Logger.Critical("GetLocalCalculatedSummaryStatus method in RepoMCCP", ex.Message);
          }
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Status for a whole plan, taken from the plan's own attainment fields. isProduct chooses the
    /// product or the channel fields, and activityType chooses the user's own or the team value.
    /// The plan is queried again by id for its completion and its cycle's thresholds.
    /// </summary>
    public static string GetLocalCalculatedMCCyclePlanStatus(MMCCyclePlan MCCyclePlan, MCCPActivityType activityType = MCCPActivityType.MyActivity, bool isProduct = false)
    {
      string returnValue = null;
      if (MCCyclePlan != null)
      { 
        try
        {
          decimal attainment;
          if (isProduct)
          {
            // A null attainment counts as zero here. Example: with completion 0.5 and an under
            // threshold that gives 0.1 after division, a null value becomes 0, and 0 <= 0.4 gives
            // under_reached__v.
            attainment = activityType == MCCPActivityType.MyActivity ? (MCCyclePlan.product_interaction_attainment__v != null ? MCCyclePlan.product_interaction_attainment__v.Value : decimal.Zero) : (MCCyclePlan.team_product_attainment__v != null ? MCCyclePlan.team_product_attainment__v.Value : decimal.Zero);
          }
          else
          {
            attainment = activityType == MCCPActivityType.MyActivity ? (MCCyclePlan.channel_interaction_attainment__v != null ? MCCyclePlan.channel_interaction_attainment__v.Value : decimal.Zero) : (MCCyclePlan.team_channel_attainment__v != null ? MCCyclePlan.team_channel_attainment__v.Value : decimal.Zero);
          }

          var planHandler = DataServiceFactory.GetInstance();
          planHandler.ObjectName = TortenexObject.mc_cycle_plan__v;
          planHandler.SelectFields = new HashSet<string> {
              "percent_cycle_completed__v"
          };
          planHandler.WhereClause = string.Format("id = '{0}'", MCCyclePlan.id);
          planHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan__v);

          // Need to grab the reached thresholds from the parent relationship
          var cycleHandler = DataServiceFactory.GetInstance();
          cycleHandler.ObjectName = TortenexObject.mc_cycle__v;
          cycleHandler.SelectFields = new HashSet<string>
          {
            "over_reached_threshold__v", "under_reached_threshold__v"
          };

          planHandler.AddParent("cycle__vr", cycleHandler);

          planHandler.Execute(true);
          var targetCyclePlan = planHandler.GetSObjects().Select(x => x as MMCCyclePlan).FirstOrDefault();
          if (targetCyclePlan != null && targetCyclePlan.References != null && targetCyclePlan.References.ContainsKey("cycle__vr"))
          {
            var cycle = targetCyclePlan.References["cycle__vr"] as MMCCycle;
            var completion = targetCyclePlan.percent_cycle_completed__v;
            if (cycle != null)
            {
              // Here the over test runs last, so over_reached__v wins when both tests hold.
              returnValue = "on_schedule__v";
              if (cycle.under_reached_threshold__v != 0 && attainment <= (completion - (cycle.under_reached_threshold__v / 100)))
              {
                  returnValue = "under_reached__v";
              }
              if (cycle.over_reached_threshold__v != 0 && attainment >= (completion + (cycle.over_reached_threshold__v / 100)))
              {
                  returnValue = "over_reached__v";
              }
            }
          }
        }
        catch (Exception ex)
        {
          Logger.Critical("GetLocalCalculatedMCCyclePlanStatus method in RepoMCCP", ex.Message);
        }
      }
      return returnValue;
    }

    /// <summary>
    /// Grabs list of cycle products in cycle, currently used to correlate name of product after pulling cycle products to multichannel
    /// </summary>
    /// <returns></returns>
    public static List<MMCCycleProduct> GetAllMMCCycleProductsForMcCycleChannel(string cycle_channel__v)
    {
      // Null when mc_cycle_product__v is not described in the metadata. Otherwise returns every
      // cycle product of the channel with all fields; errors are not caught.
      if(MetadataProvider.GetDescribeObjectResult("mc_cycle_product__v") == null)
        return null;

      var productsHandler = DataServiceFactory.GetInstance();
      productsHandler.ObjectName = TortenexObject.mc_cycle_product__v;
      productsHandler.SelectFields = GetAllFields(TortenexObject.mc_cycle_product__v);
      productsHandler.WhereClause = "cycle_channel__v = '" + cycle_channel__v + "'";
      productsHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_product__v);

      productsHandler.Execute(true);
      var list = productsHandler.GetSObjects().Select(x => x as MMCCycleProduct).ToList();

      return list;
    }

    public static List<MMCCycleProduct> GetCycleProductsByCycleProductIds(IList<string> cycleProductIds)
    {
      // Never null: null or empty input returns this empty list, and a failure is logged and
      // returns the list as filled so far.
      var products = new List<MMCCycleProduct>() ;

      if (cycleProductIds == null || !cycleProductIds.Any()) return products;

      try
      {
        // Removes duplicate ids and quotes each one. Example: a, b, a gives 'a','b' and the filter
        // id in ('a','b').
        string ids = String.Join(",", cycleProductIds.Distinct().Select(id => "'" + id + "'"));

        var cycleProductsHandler = DataServiceFactory.GetInstance();
        cycleProductsHandler.ObjectName = TortenexObject.mc_cycle_product__v;
        cycleProductsHandler.SelectFields = new HashSet<string>{
              "id", "product__v"
          };
        cycleProductsHandler.WhereClause = "id in ("+ids+")";
        cycleProductsHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_product__v);

        // The product parent brings in all product fields under product__vr for each cycle
        // product.
        var productHandler = DataServiceFactory.GetInstance();
        productHandler.ObjectName = TortenexObject.product__v;
        productHandler.SelectFields = GetAllFields(TortenexObject.product__v);
        productHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.product__v);

        cycleProductsHandler.AddParent("product__vr", productHandler);

        cycleProductsHandler.Execute(true);
        var productResult = cycleProductsHandler.GetSObjects().Select(x => x as MMCCycleProduct);

        products.AddRange(productResult);

      }
      catch (Exception ex)
      {
        Logger.Error("GetCycleProductsByCycleProductIds method in RepoMCCP", ex.Message);
      }

      return products;
    }

    /// <summary>
    /// <para>GetMCCPProductsByChannelAndTarget</para>
    /// <para>Retrieves the plan products of a plan channel for a target.</para>
    /// </summary>
    /// <param name="cycle_plan_channel__v"></param>
    /// <param name="cycle_plan_target__v"></param>
    /// <returns></returns>
    public static IList<MMCCyclePlanProduct> GetMCCPProductsByChannelAndTarget(string cycle_plan_channel__v,
      string cycle_plan_target__v)
    {
      // Null on failure; otherwise the plan products that match both the plan channel and the
      // target, with all fields.
      List<MMCCyclePlanProduct> list = null;
      try
      {
        var productsHandler = DataServiceFactory.GetInstance();
        productsHandler.ObjectName = TortenexObject.mc_cycle_plan_product__v;
        productsHandler.SelectFields = GetAllFields(TortenexObject.mc_cycle_plan_product__v);
        productsHandler.WhereClause =
          $"cycle_plan_channel__v = '{cycle_plan_channel__v}' AND cycle_plan_target__v = '{cycle_plan_target__v}'";
        productsHandler.ResultType = SObjectBuilder.GetModelType(TortenexObject.mc_cycle_plan_product__v);

        productsHandler.Execute(true);
        list = productsHandler.GetSObjects().Select(x => x as MMCCyclePlanProduct).ToList();
      }
      catch (Exception e)
      {
        Logger.Error("GetMCCPProductsByCycleAndTarget method in RepoMCCP", e.Message);
      }

      return list;

    }

    /// <summary>
    /// Reads the plan products of a plan, filtered by channel, product and detail group, using raw
    /// SQL over the prebuilt statement and mapping columns by position. Optional product metric
    /// fields are added to the select and stored in CustomFields. Returns null when channelId is
    /// empty or no product column exists, and a possibly partial list if reading fails.
    /// </summary>
    public static List<MMCCyclePlanProduct> GetMCCPProducts(string channelId, string productId, string productGroupId, string planId, IList<string> productMetricsPullinFields)
    {


      // Makes sure the statement and the column name list exist; the condition below then rejects
      // the case where no column was found.
      InitFLSMCCPProductFields();
      List<MMCCyclePlanProduct> list = null;

      if (!string.IsNullOrEmpty(channelId) && !string.IsNullOrEmpty(GetMCCPProductsSelectionStatement) && FLSMCCPProductFields != null && FLSMCCPProductFields.Count > 0)
      {
        string query = GetMCCPProductsSelectionStatement;
        // Metric columns are placed right after the checked columns by replacing " from " with the
        // metric list followed by " from ". Example: metrics m1 and m2 turn "Select a,b from ..."
        // into "Select a,b, mc_cycle_plan_product__v.m1,mc_cycle_plan_product__v.m2 from ...".
        if (!string.IsNullOrEmpty(query) && query.Contains(" from ") && (productMetricsPullinFields != null && productMetricsPullinFields.Count > 0))
        {
          var sqlQueryFieldsAppend = new StringBuilder();
          sqlQueryFieldsAppend.Append(", ");
          foreach (var metric in productMetricsPullinFields)
          {
            sqlQueryFieldsAppend.Append("mc_cycle_plan_product__v").Append(".").Append(metric).Append(",");
          }
          var sqlQueryFindIndicatorEndIndex = sqlQueryFieldsAppend.Remove(sqlQueryFieldsAppend.Length - 1, 1).Append(" from ").ToString();

          query = query.Replace(" from ",  sqlQueryFindIndicatorEndIndex);
        }

        // There are four filter shapes, depending on whether a product id and a group id are
        // given, each in a quoted-list form and a single-channel form. With neither, only the
        // channel is filtered. A group alone adds detail_group__v. A product without a group
        // requires an empty detail group. Both require both. Every shape limits rows to the plan
        // and sorts by target, channel object, then cycle channel.
        if (string.IsNullOrEmpty(productId))
        {
          if (string.IsNullOrEmpty(productGroupId))
          {
            if (channelId.StartsWith("'") && channelId.EndsWith("'"))
            {
              query = query + string.Format("mc_cycle_product__v.cycle_channel__v in ({0}) and mc_cycle_plan_target__v.cycle_plan__v = '{1}' order by mc_cycle_plan_channel__v.cycle_plan_target__v, mc_cycle_channel__v.channel_object__v, mc_cycle_product__v.cycle_channel__v", channelId, planId);
            }
            else
            {
              query = query + string.Format("mc_cycle_product__v.cycle_channel__v = '{0}' and mc_cycle_plan_target__v.cycle_plan__v = '{1}' order by mc_cycle_plan_channel__v.cycle_plan_target__v, mc_cycle_channel__v.channel_object__v, mc_cycle_product__v.cycle_channel__v", channelId, planId);
            }
          }
          else
          {
            if (channelId.StartsWith("'") && channelId.EndsWith("'"))
            {
              query = query + string.Format("mc_cycle_product__v.detail_group__v = '{0}' and  mc_cycle_product__v.cycle_channel__v in ({1}) and mc_cycle_plan_target__v.cycle_plan__v = '{2}' order by mc_cycle_plan_channel__v.cycle_plan_target__v, mc_cycle_channel__v.channel_object__v, mc_cycle_product__v.cycle_channel__v", productGroupId, channelId, planId);
            }
            else
            {
              query = query + string.Format("mc_cycle_product__v.detail_group__v = '{0}' and  mc_cycle_product__v.cycle_channel__v = '{1}' and mc_cycle_plan_target__v.cycle_plan__v = '{2}' order by mc_cycle_plan_channel__v.cycle_plan_target__v, mc_cycle_channel__v.channel_object__v, mc_cycle_product__v.cycle_channel__v", productGroupId, channelId, planId);
            }
          }
        }
        else
        {
          if (string.IsNullOrEmpty(productGroupId))
          {
            if (channelId.StartsWith("'") && channelId.EndsWith("'"))
            {
              query = query + string.Format("(mc_cycle_product__v.detail_group__v is null or length(mc_cycle_product__v.detail_group__v) = 0) and mc_cycle_product__v.product__v = '{0}' and  mc_cycle_product__v.cycle_channel__v in ({1}) and mc_cycle_plan_target__v.cycle_plan__v = '{2}' order by mc_cycle_plan_channel__v.cycle_plan_target__v, mc_cycle_channel__v.channel_object__v, mc_cycle_product__v.cycle_channel__v", productId, channelId, planId);
            }
            else
            {
              query = query + string.Format("(mc_cycle_product__v.detail_group__v is null or length(mc_cycle_product__v.detail_group__v) = 0) and mc_cycle_product__v.product__v = '{0}' and  mc_cycle_product__v.cycle_channel__v = '{1}' and mc_cycle_plan_target__v.cycle_plan__v = '{2}' order by mc_cycle_plan_channel__v.cycle_plan_target__v, mc_cycle_channel__v.channel_object__v, mc_cycle_product__v.cycle_channel__v", productId, channelId, planId);
            }
          }
          else
          {
            if (channelId.StartsWith("'") && channelId.EndsWith("'"))
            {
              query = query + string.Format("mc_cycle_product__v.detail_group__v = '{2}' and mc_cycle_product__v.product__v = '{0}' and  mc_cycle_product__v.cycle_channel__v in ({1}) and mc_cycle_plan_target__v.cycle_plan__v = '{3}' order by mc_cycle_plan_channel__v.cycle_plan_target__v, mc_cycle_channel__v.channel_object__v, mc_cycle_product__v.cycle_channel__v", productId, channelId, productGroupId, planId);
            }
            else
            {
              query = query + string.Format("mc_cycle_product__v.detail_group__v = '{2}' and mc_cycle_product__v.product__v = '{0}' and  mc_cycle_product__v.cycle_channel__v = '{1}' and mc_cycle_plan_target__v.cycle_plan__v = '{3}' order by mc_cycle_plan_channel__v.cycle_plan_target__v, mc_cycle_channel__v.channel_object__v, mc_cycle_product__v.cycle_channel__v", productId, channelId, productGroupId, planId);
            }
          }
        }
        var conn = SeltaVo.Database.DbFunc.NewPooledConn;
        using (conn.Lock(false))
        {
          var cmd = conn.CreateCommand();
          cmd.CommandText = query;

          try
          {
            // Created before reading, so rows read before a failure are kept and returned.
            list = new List<MMCCyclePlanProduct>();
            using (SQLiteDataReader db_reader = cmd.ExecuteReader(false))
            {
              while (db_reader.Read())
              {
                MMCCyclePlanProduct product = new MMCCyclePlanProduct();
                // The column index advances once for each name in FLSMCCPProductFields, matching
                // the select order built in InitFLSMCCPProductFields; the metric columns start
                // where this loop ends.
                var indexCounter = 0;
                foreach(var fieldName in FLSMCCPProductFields)
                {
                  switch (fieldName)
                  {
                    case "cycle_plan_target__v":
                      product.cycle_plan_target__v = db_reader.ValString(indexCounter);
                      break;
                    case "detail_priority__v":
                      product.detail_priority__v = db_reader.VGetInt32(indexCounter);
                      break;
                    case "product_attainment__v":
                      // Decimal columns go through the helper, which reads the value through the
                      // reader or by parsing text, depending on the field's scale.
                      product.product_attainment__v = GetDecimalFieldValueFromDbDataReader(fieldName, db_reader, indexCounter);
                      break;
                    case "product_activity_remaining__v":
                      product.product_activity_remaining__v = db_reader.VGetInt32(indexCounter);
                      break;
                    case "product_actual_activity__v":
                      product.product_actual_activity__v = db_reader.VGetInt32(indexCounter);
                      break;
                    case "team_product_attainment__v":
                      product.team_product_attainment__v = GetDecimalFieldValueFromDbDataReader(fieldName, db_reader, indexCounter);
                      break;
                    case "team_product_activity_remaining__v":
                      product.team_product_activity_remaining__v = db_reader.VGetInt32(indexCounter);
                      break;
                    case "team_product_actual_activity__v":
                      product.team_product_actual_activity__v = db_reader.VGetInt32(indexCounter);
                      break;
                    case "product_status__v":
                      product.product_status__v = db_reader.ValString(indexCounter);
                      break;
                    case "team_product_status__v":
                      product.team_product_status__v = db_reader.ValString(indexCounter);
                      break;
                    case "detail_group__v":
                      product.detail_group__v = db_reader.ValString(indexCounter);
                      break;
                    case "product__v":
                      product.product__v = db_reader.ValString(indexCounter);
                      break;
                    case "cycle_channel__v":
                      product.cycle_channel__v = db_reader.ValString(indexCounter);
                      break;
                    case "channel_object__v":
                      product.channel_object__v = db_reader.ValString(indexCounter);
                      break;
                    case "last_activity_datetime__v":
                      product.last_activity_datetime__v = db_reader.VGetDateTime(indexCounter);
                      break;
                    case "last_activity_date__v":
                      product.last_activity_date__v = db_reader.VGetDate(indexCounter);
                      break;
                    case "team_last_activity_datetime__v":
                      product.team_last_activity_datetime__v = db_reader.VGetDateTime(indexCounter);
                      break;
                    case "team_last_activity_date__v":
                      product.team_last_activity_date__v = db_reader.VGetDate(indexCounter);
                      break;
                    case "product_name__v":
                      product.product_name__v = db_reader.ValString(indexCounter);
                      break;
                  }
                  indexCounter++;
                }
                // Metric values are read from the columns that follow the checked ones, in the
                // same order as productMetricsPullinFields.
                if (productMetricsPullinFields != null && productMetricsPullinFields.Count > 0)
                {
                  foreach (var metric in productMetricsPullinFields )
                  {
                    var metricField = MetadataProvider.GetFieldDefn(TortenexObject.mc_cycle_plan_product__v, metric);
                    if (metricField != null)
                    {
                      // The field type from the plan product metadata decides how each metric
                      // value is read and what type is stored in CustomFields.
                      switch (metricField.Type)
                      {
                        case FieldType.Boolean:
                          product.CustomFields[metric] = db_reader.ValStringAsBool(indexCounter);
                          break;
                        case FieldType.Number:
                          // Whole-number fields are read as Int64. If that gives null, the value
                          // is read as a decimal and converted to long, which drops any fraction.
                          // A precision up to 9 stores an int, and a larger precision stores a
                          // long?. Example: a stored 12 is kept as int 12 with precision 5 and as
                          // long 12 with precision 12.
                          if (metricField.Scale == 0)
                          {
                            var intValue = db_reader.VGetInt64(indexCounter);
                            if (intValue == null)
                            {
                              //Scale is set to zero, but value returned for this field expects a decimal
                              var decimalValue = db_reader.VGetDecimal(indexCounter, metricField.Scale);
                              if (decimalValue != null)
                              {
                                intValue = (long?)decimalValue;
                              }
                            }

                            if (metricField.Precision <= 9 && intValue != null)
                            {
                              product.CustomFields[metric] = (int)intValue;
                            }
                            else
                            {
                              product.CustomFields[metric] = intValue;
                            }
                          }
                          else if (metricField.Precision < 15)
                          {
                            // A precision below 15 with a non-zero scale uses the reader's decimal
                            // read at that scale.
                            product.CustomFields[metric] = db_reader.VGetDecimal(indexCounter, metricField.Scale);
                          }
                          else
                          {
                            // A precision of 15 or more is read as text and parsed with invariant
                            // culture. An empty value leaves the metric unset. An unparsable value
                            // throws into the outer catch, so the returned list stops at the rows
                            // already added.
                            var strValue = db_reader.ValString(indexCounter);
                            if (!string.IsNullOrEmpty(strValue))
                            {
                              product.CustomFields[metric] = decimal.Parse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);
                            }
                          }
                          break;
                        case FieldType.DateTime:
                          product.CustomFields[metric] = db_reader.VGetDateTime(indexCounter);
                          break;
                        case FieldType.Date:
                          product.CustomFields[metric] = db_reader.VGetDate(indexCounter);
                          break;
                        default:
                          // Other types are stored as read, and null becomes an empty string, so
                          // every such metric key has a value.
                          product.CustomFields[metric] = db_reader.Val(indexCounter);
                          if (product.CustomFields[metric] == null)
                          {
                            product.CustomFields[metric] = string.Empty;
                          }
                          break;
                      }
                      indexCounter++;
                    }
                  }
                }
                list.Add(product);
              }
            };
          }
          catch (Exception e)
          {
            Logger.Critical("GetMCCPProducts method, RepoMCCP", e.Message);
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Returns the decimal value, always reading the scale from the field definition.
    /// This is because the real scale of the number from VaultMobileService might be larger than 15 characters including the decimal point.
    /// When this happens, db_reader results in parsing error Systems.OverflowException because Microsoft decimal can only hold 28 characters including decimal point.
    /// We therefore read those fields as string and cast to decimal. The number can be rouned off to 28 characters.
    /// </summary>
    /// <param name="fieldName"></param>
    /// <param name="dbReader"></param>
    /// <param name="colIndex"></param>
    /// <returns></returns>
    private static decimal? GetDecimalFieldValueFromDbDataReader(string fieldName, SQLiteDataReader dbReader, int colIndex)
    {
      // Field definitions are looked up on the plan product object only; a missing definition
      // gives null.
      var fldDefn = MetadataProvider.GetFieldDefn(TortenexObject.mc_cycle_plan_product__v, fieldName);
      if (fldDefn == null)
      {
        return null;
      }

      // A scale below 15 is read directly at that scale. Otherwise the text is parsed with
      // invariant culture, and an empty value or a parse failure gives null instead of an
      // exception. Example: scale 18 and the text 0.123 give 0.123.
      if (fldDefn.Scale < 15)
      {
        return dbReader.VGetDecimal(colIndex, fldDefn.Scale);
      }
      else
      {
        var strValue = dbReader.ValString(colIndex);
        if (string.IsNullOrEmpty(strValue))
        {
          return null;
        }

        var tryParseSuccess = decimal.TryParse(strValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal decimalValue);
        if (!tryParseSuccess)
        {
          return null;
        }

        return decimalValue;
      }
     
    }

    /// <summary>
    /// Returns distinct rows of detail priority, cycle channel, product and detail group for the
    /// plan and filters, using the same four filter shapes as GetMCCPProducts. Never returns null:
    /// a missing field gives an empty list, and a failure gives the rows read so far.
    /// </summary>
    public static List<ChannelProductDetailPriority> GetChanelPrioritiesDict(string channelId, string productId, string productGroupId, string planId)
    {
      var dictTemp = new List<ChannelProductDetailPriority>();
      try
      {
        var metadataProvider = MetadataProvider;
        var hasDetailPriority = metadataProvider.DoesFieldExist("mc_cycle_plan_product__v", "detail_priority__v");
        // This check tests cycle_channel__v on the cycle product; the query runs only when both
        // checked fields exist.
        var hasProductOrProductGroup = metadataProvider.DoesFieldExist("mc_cycle_product__v", "cycle_channel__v");

        if (hasDetailPriority && hasProductOrProductGroup)
        {
          var query = new StringBuilder("select DISTINCT mc_cycle_plan_product__v.detail_priority__v, mc_cycle_product__v.cycle_channel__v, mc_cycle_product__v.product__v, mc_cycle_product__v.detail_group__v");
          query.Append(" from mc_cycle_plan_product__v inner join mc_cycle_product__v on mc_cycle_product__v.id = mc_cycle_plan_product__v.cycle_product__v");
          query.Append(" inner join mc_cycle_channel__v on mc_cycle_product__v.cycle_channel__v = mc_cycle_channel__v.id");
          query.Append(" inner join mc_cycle_plan_channel__v on mc_cycle_plan_product__v.cycle_plan_channel__v = mc_cycle_plan_channel__v.id");
          query.Append(" inner join mc_cycle_plan_target__v on mc_cycle_plan_target__v.id = mc_cycle_plan_channel__v.cycle_plan_target__v where ");
          if (string.IsNullOrEmpty(productId))
          {
            if (string.IsNullOrEmpty(productGroupId))
            {
              // channelId must not be null, because StartsWith is called on it; a null throws into
              // the catch and the list comes back empty.
              if (channelId.StartsWith("'") && channelId.EndsWith("'"))
              {
                // Sorted by cycle channel and then by priority, so each channel's rows come in
                // priority order.
                query.Append(string.Format("mc_cycle_product__v.cycle_channel__v in ({0}) and mc_cycle_plan_target__v.cycle_plan__v = '{1}' order by mc_cycle_product__v.cycle_channel__v, mc_cycle_plan_product__v.detail_priority__v", channelId, planId));
              }
              else
              {
                query.Append(string.Format("mc_cycle_product__v.cycle_channel__v = '{0}' and mc_cycle_plan_target__v.cycle_plan__v = '{1}' order by mc_cycle_product__v.cycle_channel__v, mc_cycle_plan_product__v.detail_priority__v", channelId, planId));
              }
            }
            else
            {
              if (channelId.StartsWith("'") && channelId.EndsWith("'"))
              {
                query.Append(string.Format("mc_cycle_product__v.detail_group__v = '{0}' and  mc_cycle_product__v.cycle_channel__v in ({1}) and mc_cycle_plan_target__v.cycle_plan__v = '{2}' order by mc_cycle_product__v.cycle_channel__v, mc_cycle_plan_product__v.detail_priority__v", productGroupId, channelId, planId));
              }
              else
              {
                query.Append(string.Format("mc_cycle_product__v.detail_group__v = '{0}' and  mc_cycle_product__v.cycle_channel__v = '{1}' and mc_cycle_plan_target__v.cycle_plan__v = '{2}' order by mc_cycle_product__v.cycle_channel__v, mc_cycle_plan_product__v.detail_priority__v", productGroupId, channelId, planId));
              }
            }
          }
          else
          {
            if (string.IsNullOrEmpty(productGroupId))
            {
              if (channelId.StartsWith("'") && channelId.EndsWith("'"))
              {
                query.Append(string.Format("(mc_cycle_product__v.detail_group__v is null or length(mc_cycle_product__v.detail_group__v) = 0) and mc_cycle_product__v.product__v = '{0}' and  mc_cycle_product__v.cycle_channel__v in ({1}) and mc_cycle_plan_target__v.cycle_plan__v = '{2}' order by mc_cycle_product__v.cycle_channel__v, mc_cycle_plan_product__v.detail_priority__v", productId, channelId, planId));
              }
              else
              {
                query.Append(string.Format("(mc_cycle_product__v.detail_group__v is null or length(mc_cycle_product__v.detail_group__v) = 0) and mc_cycle_product__v.product__v = '{0}' and  mc_cycle_product__v.cycle_channel__v = '{1}' and mc_cycle_plan_target__v.cycle_plan__v = '{2}' order by mc_cycle_product__v.cycle_channel__v, mc_cycle_plan_product__v.detail_priority__v", productId, channelId, planId));
              }
            }
            else
            {
              if (channelId.StartsWith("'") && channelId.EndsWith("'"))
              {
                query.Append(string.Format("mc_cycle_product__v.detail_group__v = '{2}' and mc_cycle_product__v.product__v = '{0}' and  mc_cycle_product__v.cycle_channel__v in ({1}) and mc_cycle_plan_target__v.cycle_plan__v = '{3}' order by mc_cycle_product__v.cycle_channel__v, mc_cycle_plan_product__v.detail_priority__v", productId, channelId, productGroupId, planId));
              }
              else
              {
                query.Append(string.Format("mc_cycle_product__v.detail_group__v = '{2}' and mc_cycle_product__v.product__v = '{0}' and  mc_cycle_product__v.cycle_channel__v = '{1}' and mc_cycle_plan_target__v.cycle_plan__v = '{3}' order by mc_cycle_product__v.cycle_channel__v, mc_cycle_plan_product__v.detail_priority__v", productId, channelId, productGroupId, planId));
              }
            }
          }
          var conn = SeltaVo.Database.DbFunc.NewPooledConn;
          using (conn.Lock(false))
          {
            var cmd = conn.CreateCommand();
            cmd.CommandText = query.ToString();
            using (SQLiteDataReader db_reader = cmd.ExecuteReader(false))
            {
              while (db_reader.Read())
              {
                // Columns are read by position: 0 is the priority, 1 the channel, 2 the product
                // and 3 the group.
                var channelDetailPriority = new ChannelProductDetailPriority
                {
                  ChannelId = db_reader.ValString(1),
                  ProductId = db_reader.ValString(2),
                  DetailPriority = db_reader.VGetInt32(0),
                  ProductGroupId = db_reader.ValString(3)
                };
                dictTemp.Add(channelDetailPriority);
              }
            };
          }
        }
      }
      catch (Exception e)
      {
        Logger.Critical("GetChanelPrioritiesDict method, RepoMCCP", e.Message);
      }

      return dictTemp;
    }

    /// <summary>
    /// Decides from metadata alone whether the team switch is visible. Channel support needs both
    /// channel attainment fields on the plan and both attainment fields on the summary. If the plan
    /// product object is not described, channel support is enough; if it is, two product fields on
    /// the plan are also required. Example: all four channel and summary fields present and the
    /// product object present, but team_product_attainment__v missing on the plan, gives false.
    /// </summary>
    public static bool HasTeamSwitchVisibility()
    {
      var showSwitch = false;

      var metadataProvider = MetadataProvider;

      //needed fields mc_cycle_plan__v
      var fieldChannelDoesExists = metadataProvider.GetObjectField("channel_interaction_attainment__v",
        "mc_cycle_plan__v");
      var fieldPlanDoesExists = metadataProvider.GetObjectField("team_channel_attainment__v", "mc_cycle_plan__v");

      //needed fields mc_cycle_plan_summary__v
      var fieldSummaryDoesExists = metadataProvider.GetObjectField("attainment__v", "mc_cycle_plan_summary__v");
      var fieldTeamSummaryDoesExists = metadataProvider.GetObjectField("team_attainment__v", "mc_cycle_plan_summary__v");

      //needed fields cycle_plan_product__v
      var fieldProductsObject = metadataProvider.GetDescribeObjectResult("mc_cycle_plan_product__v");
      // Both product fields are looked up on mc_cycle_plan__v, and only the object check above
      // uses mc_cycle_plan_product__v.
      var fieldProductStatus = metadataProvider.GetObjectField("product_interaction_attainment__v", "mc_cycle_plan__v");
      var fieldProductAttainment = metadataProvider.GetObjectField("team_product_attainment__v", "mc_cycle_plan__v");

      // Test if Team Channel object can be visible
      var channelsOnFormat = fieldChannelDoesExists != null && fieldPlanDoesExists != null &&
                             fieldSummaryDoesExists != null && fieldTeamSummaryDoesExists != null;
      // Test if Team Product object can be visible
      var productOnFormat = fieldProductStatus != null && fieldProductAttainment != null &&
                            fieldSummaryDoesExists != null && fieldTeamSummaryDoesExists != null;
      // Test Channels Object
      if (channelsOnFormat && fieldProductsObject == null)
      {
        // Reached when channel support holds and the plan product object is not described.
        showSwitch = true;
      }
      //Test Channels and Products Object
      else if (channelsOnFormat && fieldProductsObject != null)
      {
        if (productOnFormat)
          showSwitch = true;
      }

      return showSwitch;
    }

    /// <summary>
    /// Null until the first read; Clear sets it back to null.
    /// </summary>
    private static bool? _showTeamSwitchOnTargets = null;
    public static bool ShowTeamSwitchOnTargets
    {
      get
      {
        // Computed once and then reused; metadata changes are picked up only after Clear.
        if (_showTeamSwitchOnTargets == null)
        {
          _showTeamSwitchOnTargets = GetShowTeamSwitchOnTargets();
        }
        return _showTeamSwitchOnTargets.Value;
      }
    }

    /// <summary>
    /// True only when the plan channel object is queryable and every required team field exists. If
    /// the plan product object is not queryable, fields beginning with team_product are skipped on
    /// targets and channels, and the product list is not checked. Returns false at the first
    /// missing field.
    /// </summary>
    public static bool GetShowTeamSwitchOnTargets()
    {
      var cyclePlanChObj = MetadataProvider.GetDescribeObjectResult("mc_cycle_plan_channel__v");
      if (cyclePlanChObj == null || !cyclePlanChObj.Queryable)
      {
        return false;
      }

      var hasProductTeamMetrics = false;
      var cyclePlanPrObj = MetadataProvider.GetDescribeObjectResult("mc_cycle_plan_product__v");
      if (cyclePlanPrObj != null && cyclePlanPrObj.Queryable)
      {
        hasProductTeamMetrics = true;
      }

      // Example: if the product object is not queryable, team_product_status__v is skipped, but
      // team_channel_status__v must still exist on the target.
      foreach (var field in TargetsTeamFields)
      {
        if(!hasProductTeamMetrics && field.StartsWith("team_product", StringComparison.OrdinalIgnoreCase) )
          continue;
        if (MetadataProvider.GetObjectField(field, TortenexObject.mc_cycle_plan_target__v) == null)
        {
          return false;
        }
      }

      if (hasProductTeamMetrics)
      {
        // Checked only when the plan product object is queryable; every field in ProductTeamFields
        // must then exist on the plan product.
        foreach (var field in ProductTeamFields)
        {
          if (MetadataProvider.GetObjectField(field, TortenexObject.mc_cycle_plan_product__v) == null)
            return false;
        }
      }

      foreach (var field in ChannelTeamFields)
      {
        if (!hasProductTeamMetrics && field.StartsWith("team_product", StringComparison.OrdinalIgnoreCase))
          continue;
        if (MetadataProvider.GetObjectField(field, TortenexObject.mc_cycle_plan_channel__v) == null)
        {
          return false;
        }
      }
      return true;
    }
    // Required target fields to report on a team_* field label
    private static readonly IList<string> TargetsTeamFields = new List<string>(new[]
    {
        "team_channel_attainment__v", "team_channel_interactions_actual__v", "team_channel_interactions_earned__v", "team_channel_interactions_goal__v", "team_channel_interactions_max__v", "team_channel_interactions_remaining__v", "team_channel_status__v", "team_product_attainment__v", "team_product_interactions_earned__v", "team_product_interactions_goal__v", "team_product_status__v" }
    );
    // Required product fields to report on a team_* field label
    private static readonly IList<string> ProductTeamFields = new List<string>(new[]
    {
        "team_product_actual_activity__v", "team_product_activity_goal__v", "team_product_activity_max__v", "team_product_activity_remaining__v", "team_product_attainment__v", "team_product_interactions_actual__v", "team_product_interactions_earned__v", "team_product_interactions_goal__v", "team_product_status__v" }
    );
    // Required channel fields to report on a team_* field label
    private static readonly IList<string> ChannelTeamFields = new List<string>(new[]
    {
        "team_channel_activity_actual__v", "team_channel_activity_goal__v", "team_channel_activity_max__v", "team_channel_activity_remaining__v", "team_channel_attainment__v", "team_channel_interactions_actual__v", "team_channel_interactions_earned__v", "team_channel_interactions_goal__v", "team_channel_status__v", "team_product_attainment__v", "team_product_interactions_earned__v", "team_product_interactions_goal__v", "team_product_status__v" }
    );

    /// <summary>
    /// <para>GetProductMetricsPullinFields</para>
    /// <para>This method takes the cycle Id, productId and product group Id and reads the applicable product metrics
    /// selected on the matching cycle product.</para>
    /// <para>Those metrics are then correlated with the plan product page layout fields, returning the
    /// zvod_pm_ fields to be pulled into the plan product retrieval.</para>
    /// </summary>
    /// <param name="cycle__v"></param>
    /// <param name="productId"></param>
    /// <param name="productGroupId"></param>
    /// <returns></returns>
    internal static IList<string> GetProductMetricsPullinFields(string cycle__v, string productId, string productGroupId)
    {
      // Never null. It is empty when nothing matches, and it may be empty or partly filled after
      // an error, because the catch below discards exceptions without logging.
      IList<string> pullInMetrics = new List<string>();
      var pageLayoutFieldPicklistValue = string.Empty;
      try
      {
        // Takes the metric list from the first cycle product in the cycle that matches the product
        // and group and has a non-empty metric value; LIMIT 1 means other matching cycle products
        // are ignored. Without a group id, only cycle products with no detail group match.
        var query = "Select mc_cycle_product__v.applicable_product_metrics__v From mc_cycle_product__v INNER JOIN mc_cycle_channel__v on mc_cycle_product__v.cycle_channel__v = mc_cycle_channel__v.id WHERE ";
        if (string.IsNullOrEmpty(productGroupId))
        {
          query = query + string.Format("(mc_cycle_product__v.detail_group__v is null or length(mc_cycle_product__v.detail_group__v) = 0) and mc_cycle_product__v.product__v = '{0}' and  mc_cycle_channel__v.cycle__v = '{1}' and length(mc_cycle_product__v.applicable_product_metrics__v) > 0 LIMIT 1", productId, cycle__v);
        }
        else
        {
          query = query + string.Format("mc_cycle_product__v.detail_group__v = '{0}' and mc_cycle_product__v.product__v = '{1}' and  mc_cycle_channel__v.cycle__v = '{2}' and length(mc_cycle_product__v.applicable_product_metrics__v) > 0 LIMIT 1", productGroupId, productId, cycle__v);
        }
        var conn = SeltaVo.Database.DbFunc.NewPooledConn;
        using (conn.Lock(false))
        {
          var cmd = conn.CreateCommand();
          cmd.CommandText = query;
          using (SQLiteDataReader db_reader = cmd.ExecuteReader(false))
          {
            if (db_reader.Read())
            {
              pageLayoutFieldPicklistValue = db_reader.ValString(0);
            }
          }
        }
        if (!string.IsNullOrEmpty(pageLayoutFieldPicklistValue))
        {
          // The metric value is a comma-separated list of field names, and empty pieces are
          // dropped. The match below is exact and case-sensitive, so a name with surrounding
          // spaces does not match.
          var arrPageLayoutFields = pageLayoutFieldPicklistValue.Split(new char[] { ','}, StringSplitOptions.RemoveEmptyEntries);
          if (arrPageLayoutFields != null && arrPageLayoutFields.Length > 0)
          {
            var productPageLayoutFields = GetMCCPProductPagelayoutFieldNamesVerticalOrder();
            if (productPageLayoutFields != null && productPageLayoutFields.Count > 0)
            {
              // The result follows page layout order, not metric value order. A field must be on
              // the layout, appear in the metric list, start with zvod_pm_ and exist on the plan
              // product. Example: the metric value zvod_pm_b__v,zvod_pm_a__v with layout order a
              // then b returns a, b.
              foreach (var field in productPageLayoutFields)
              {
                if (!string.IsNullOrEmpty(field) && arrPageLayoutFields.Contains(field) && field.StartsWith("zvod_pm_") && MetadataProvider.DoesFieldExist("mc_cycle_plan_product__v", field))
                {
                  pullInMetrics.Add(field);
                }
              }
            }
          }
        }
      }
      catch
      {
      }
      return pullInMetrics;
    }

    /// <summary>
    /// GetMCCPProductPagelayoutFieldNamesVerticalOrder
    /// </summary>
    /// <returns></returns>
    private static IList<string> GetMCCPProductPagelayoutFieldNamesVerticalOrder()
    {
      // Flattens the plan product page layout section by section and field by field, keeping
      // layout order. The list is empty when no page configuration is built.
      var fieldNames = new List<string>();
      var verticalSections = DescribePageBuilder.CreatePageConfig(TortenexObject.mc_cycle_plan_product__v, null, true);

      if (verticalSections != null)
      {
        foreach (var section in verticalSections.VSections)
        {
          foreach (var field in section.PageFields)
          {
            fieldNames.Add(field.GetFieldName());           
          }
        }
      }
      return fieldNames;
    }
  }
}
