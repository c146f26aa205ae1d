/*
 * Pairs a group title with the filter items shown under it.
 */
namespace SeltaVo.ViewModel.EM
{
    public record EMRecordFilterGroup(string Title, IEMRecordFilter[] Items);
}
