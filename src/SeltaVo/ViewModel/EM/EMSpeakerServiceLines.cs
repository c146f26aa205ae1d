/*
 * Immutable display rows that pair a speaker service with its rate, and a training topic with its
 * end date. Each string defaults to empty.
 */
using SeltaVo.ViewModel.Events;

namespace SeltaVo.ViewModel.EM
{
    public record EMSpeakerServiceRow
    {
        public string Service { get; init; } = string.Empty;
        public string Rate { get; init; } = string.Empty;
    }

    public record EMSpeakerTrainingRow
    {
        public string Topic { get; init; } = string.Empty;
        public string EndDate { get; init; } = string.Empty;
    }
}
