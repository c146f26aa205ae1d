/*
 * Enums for sample handling: which TDDD validation to run, the sample wizard's steps, and a list
 * or number-pad quantity view.
 */
using Vanara.PInvoke;
using SeltaVo.Model;
using SeltaVo.Repository.Core;
using SeltaVo.Resources;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.Call;

public enum TDDDValidationEnum
{
    NoValidation,
    ValidateAllProducts,
    ValidateCategoryThreeOrEmpty
}

/// <summary>
/// Members take implicit values 0 to 6 in declaration order.
/// </summary>
public enum SampleWizardStep
{
    ProductStep,
    ItemStep,
    LotStep,
    ShipToLocationStep,
    ShipToAddressStep,
    RecipientStep,
    QuantityStep,
}

public enum SampleQuantityViewTypes
{
    ListView,
    NumberPadView
}
