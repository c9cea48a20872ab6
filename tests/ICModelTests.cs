using System.Collections.Generic;
using System.Reflection;
using CommonModule;
using Xunit;

namespace GenericGUI.Tests
{
    public class ICModelTests
    {
        /// <summary>
        /// The views bind to ICModel by property name: a change must be raised under the name of
        /// the property that changed, or the bound control never refreshes.
        /// </summary>
        [Fact]
        public void EveryChangeIsRaisedUnderThePropertysOwnName()
        {
            var model = new ICModel();
            var raised = new List<string>();
            model.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            int notifying = 0;
            foreach (PropertyInfo property in typeof(ICModel).GetProperties())
            {
                if (!property.CanWrite || (property.PropertyType != typeof(int) && property.PropertyType != typeof(bool)))
                    continue;
                raised.Clear();
                object value = property.PropertyType == typeof(int) ? (object)7 : !(bool)property.GetValue(model);
                property.SetValue(model, value);
                if (raised.Count == 0)
                    continue;
                notifying++;
                Assert.Equal(new[] { property.Name }, raised);
            }
            Assert.Equal(11, notifying);
        }
    }
}
