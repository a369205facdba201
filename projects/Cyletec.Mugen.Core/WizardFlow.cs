/*
 * Holds a wizard as an ordered list of (header key, view model type) pairs. Steps groups every
 * pair with the same key, whether or not the pairs are adjacent, in order of each key's first
 * appearance. For example, [("A",T1),("B",T2),("A",T3)] gives steps A(T1,T3) and B(T2), StepCount
 * 2, and GetStepIndex(T3) 0. Both GetStepIndex methods return -1 when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyletec.Mugen
{
    public class WizardFlow : List<Tuple<string, Type>>
    {
        /// <summary>
        /// Returns the first item whose runtime type is T, or null when there is none.
        /// </summary>
        public T GetStep<T>() where T : Tuple<string, Type>
        {
            foreach (var item in this)
            {
                if (item is T valueType)
                {
                    return valueType;
                }
            }

            return default;
        }

        public int GetStepIndex(string headerKey)
        {
            var i = 0;
            foreach (var s in Steps)
            {
                if (s.Key == headerKey)
                    return i;
                i++;
            }

            return -1;
        }


        public int GetStepIndex(Type viewModelType)
        {
            if (viewModelType == null)
                return -1;
            var i = 0;
            foreach (var s in Steps)
            {
                if (s.Any(x => x.Item2 == viewModelType))
                    return i;
                i++;
            }

            return -1;
        }

        public IEnumerable<IGrouping<string, Tuple<string, Type>>> Steps => this.GroupBy(i => i.Item1);

        public string Name { get; set; }

        public int StepCount => this.GroupBy(i => i.Item1).Count();
    }
}
