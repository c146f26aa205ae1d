/*
 * Outcome codes: None for no error and RestrictedProduct for the one error case defined.
 */
using Metadata.SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository.Core;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.CLM;

public enum ErrorCode
{
    None,
    RestrictedProduct
}
