/*
 * Extends the notifying model so that change notifications are suppressed while CreationScope
 * reports that creation is in progress, and records the names of properties changed outside that
 * scope in ChangedProperties. Raising all properties at once clears the recorded set.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Beam.Common.Core.Helpers
{
    public class EntityPropertyChanged : BaseNotifyingModel
    {
        protected readonly HashSet<string> ChangedProperties = new HashSet<string> ();

        protected override void OnPropertyChanged<T>(Expression<System.Func<T>> selectorExpression)
        {
            if (!CreationScope.InTheCreationScope)
                base.OnPropertyChanged(selectorExpression);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            if (!CreationScope.InTheCreationScope)
            {
                ChangedProperties.Add(propertyName);
                base.OnPropertyChanged(propertyName);
            }
        }

        protected override void RaiseAllPropertiesChanged()
        {
            if (!CreationScope.InTheCreationScope)
                base.RaiseAllPropertiesChanged();

            // Cleared even inside the creation scope, so a full refresh always leaves no recorded
            // changes.
            ClearChanges();
        }

        protected void ClearChanges()
        {
            ChangedProperties.Clear();
        }
    }
}
