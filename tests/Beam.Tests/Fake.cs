using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Beam.Tests
{
    /// <summary>
    /// Interface fake: a member answers from the handler when it returns non-null, otherwise with
    /// a completed task or the return type's default.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Func<string, object[], object> _handler;

        /// <summary>A fake of <typeparamref name="T"/> answering from the handler (member name, arguments).</summary>
        public static T Create(Func<string, object[], object> handler = null)
        {
            var proxy = Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy)._handler = handler;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var result = _handler?.Invoke(method.Name, args);
            var type = method.ReturnType;
            if (result != null || type == typeof(void))
            {
                return result;
            }

            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }

            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
