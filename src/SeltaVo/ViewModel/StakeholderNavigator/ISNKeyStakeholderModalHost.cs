using System.Threading.Tasks;

namespace SeltaVo.ViewModel.StakeholderNavigator {
    /// <summary>
    /// What a Key Stakeholder modal is opened for.
    /// </summary>
    public enum KeyStakeholderModalMode {
        Add,
        Edit,
        Remove
    }

    /// <summary>
    /// The page that shows the Key Stakeholder modal. ShowAsync gives null when the modal was
    /// dismissed without a result.
    /// </summary>
    public interface ISNKeyStakeholderModalHost {
        Task<KeyStakeholderResult> ShowAsync(KeyStakeholderModalRequest request);
    }
}
