/*
 * Names for the samples state settings table, a mix of ConstantsAPI values and literal field
 * names.
 */
using SeltaVo.Metadata;

namespace SeltaVo.Database.TableConstants
{
    /// <summary>
    /// Names of the local samples state settings table.
    /// </summary>
    public static class ConstantsTable_SampleStateSetting
    {
        public const string LocalObjectName = ConstantsAPI.OBJ_Sample_State;
        public const string Field_State_Distributor_Required = "state_distributor_required__v";
        /// <summary>
        /// Comes from ConstantsAPI, unlike the literal Field_CdsRequired below.
        /// </summary>
        public const string Field_CdsNonControlledRequired = ConstantsAPI.FLD_SAMPLE_STATE_CDS_FOR_NON_CONTROLLED;
        public const string Field_CdsRequired = "cds_required__v";
        public const string Field_Setting = "setting__v";
    }
}
