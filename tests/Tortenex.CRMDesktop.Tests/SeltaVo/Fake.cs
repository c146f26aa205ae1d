using System.Reflection;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>
    /// A test double for a service interface whose real implementation does not build yet: the
    /// named methods answer through the given functions and count their calls; any other member
    /// returns its type's default.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Dictionary<string, Func<object[], object>> _answers;

        public Dictionary<string, int> Calls { get; } = new Dictionary<string, int>();

        public static (T Service, Fake<T> Fake) Create(params (string Method, Func<object[], object> Answer)[] answers)
        {
            var service = DispatchProxy.Create<T, Fake<T>>();
            var fake = (Fake<T>)(object)service;
            fake._answers = answers.ToDictionary(a => a.Method, a => a.Answer);
            return (service, fake);
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls[targetMethod.Name] = Calls.GetValueOrDefault(targetMethod.Name) + 1;
            if (_answers.TryGetValue(targetMethod.Name, out var answer))
            {
                return answer(args);
            }
            var type = targetMethod.ReturnType;
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
