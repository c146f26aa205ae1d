/*
 * Models one account row of the profiling table, whose per-attribute field values roll their
 * change and error state up to the row. AddField stores each field and subscribes to its
 * PropertyChanged. A field's HasChanged notification recomputes the row's HasChanged. A HasError
 * notification re-raises HasErrors and Errors, so listeners can refresh their totals.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SeltaVo.ViewModel.AccountProfiling
{
    /// <summary>
    /// Represents a single row in the Account Profiling table, which is an account with dictionary of ProfilingFieldValues per attribute.
    /// </summary>
    public class VMProfilingRow : INotifyPropertyChanged
    {
        private bool _isChanged = false;

        public string? FormattedName { get; set; }
        public string? Id { get; set; }
        public string? AccountType { get; set; }
        public string? AddressId { get; set; }
        public bool HasAddress => !string.IsNullOrEmpty(AddressId);
        public string? TsfId { get; set; }
        public bool HasTsf => !string.IsNullOrEmpty(TsfId);

        /// <summary>
        /// Keyed by attribute id; the sheet looks up sort, filter and picklist values with that id.
        /// </summary>
        public Dictionary<string, ProfilingFieldValue> Fields { get; } = new Dictionary<string, ProfilingFieldValue>();

        public bool HasChanged
        {
            get
            {
                return _isChanged;
            }
            private set
            {
                // Notifies only on a real transition, so recomputing to the same value stays
                // silent.
                if (_isChanged != value)
                {
                    _isChanged = value;
                    OnPropertyChanged(nameof(HasChanged));
                }
            }
        }

        public bool HasErrors => Fields.Values.Any(f => f.HasError);

        public IEnumerable<string> Errors => Fields.Values.Where(f => f.HasError).Select(f => f.ErrorMessage!);

        /// <summary>
        /// Adding with a key already present replaces the stored field.
        /// </summary>
        public void AddField(string key, ProfilingFieldValue field)
        {
            Fields[key] = field;
            field.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(field.HasChanged))
                {
                    // Recomputed over all fields rather than copied from the sender, so the row
                    // turns unchanged again only when no field reports HasChanged.
                    HasChanged = Fields.Values.Any(f => f.HasChanged);
                }
                else if (e.PropertyName == nameof(field.HasError))
                {
                    OnPropertyChanged(nameof(HasErrors));
                    OnPropertyChanged(nameof(Errors));
                }
            };
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new(propertyName));
        }
    }
}
