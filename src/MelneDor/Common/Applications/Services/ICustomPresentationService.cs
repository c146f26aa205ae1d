namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// The custom presentation service that the rest of the program resolves (CustomPresentationServiceImpl):
    /// the operations of <see cref="ICustomPresentationServiceInner"/>, forwarded to the registered inner
    /// service, with ClearCache also announcing the cleared cache.
    /// </summary>
    public interface ICustomPresentationService : ICustomPresentationServiceInner
    {
    }
}
