/*
 * Builds object graphs fluently through member-access lambdas. Each Set resolves its lambda to a
 * field or property by reflection and writes the value into the wrapped object. Construct creates
 * a child object without running its constructor and lets a nested callback fill it. Value returns
 * the result, and every builder method returns this so calls chain.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace Cyletec.NDI.Utilities
{
    public class ObjectManipulator<T>
    {
        private T obj;

        public ObjectManipulator(T obj)
        {
            this.obj = obj;
        }

        public static ObjectManipulator<T> ConstructEmpty()
        {
            // GetUninitializedObject runs no constructor or field initializer, so every field
            // starts at zero or null.
            return new ObjectManipulator<T>((T)FormatterServices.GetUninitializedObject(typeof(T)));
        }

        private static MemberInfo GetMemberInfo<TField>(Expression<Func<T, TField>> expression)
        {
            if (!(expression.Body is MemberExpression member))
            {
                member = null;
                // A member converted to TField, such as x => (object)x.Count, arrives wrapped in a
                // Convert node, and its operand holds the member.
                if (expression.Body is UnaryExpression unary)
                {
                    member = unary.Operand as MemberExpression;
                }

                if (member == null)
                {
                    throw new ArgumentException("Expression is not a MemberExpression", "expression");
                }
            }

            return member.Member;
        }

        public ObjectManipulator<T> Construct<TMember>(Expression<Func<T, TMember>> target, Action<ObjectManipulator<TMember>> func)
        {
            var m = ObjectManipulator<TMember>.ConstructEmpty();

            TMember obj = m.obj;

            // The child is assigned before func runs, so for reference types func fills the same
            // instance already stored in target.
            this.Set<TMember>(target, obj);
            func(m);

            return this;
        }

        public ObjectManipulator<T> Set<TMember>(Expression<Func<T, TMember>> target, TMember value)
        {
            MemberInfo member = GetMemberInfo<TMember>(target);
            if (member is PropertyInfo)
            {
                ((PropertyInfo)member).SetValue(this.obj, value);
            }
            else if (member is FieldInfo)
            {
                ((FieldInfo)member).SetValue(this.obj, value);
            }
            else
            {
                throw new NotSupportedException();
            }

            return this;
        }

        public ObjectManipulator<T> Set<TMember>(Expression<Func<T, TMember>> target, TMember value, Action<TMember> func)
        {
            MemberInfo member = GetMemberInfo<TMember>(target);
            if (member is PropertyInfo)
            {
                ((PropertyInfo)member).SetValue(this.obj, value);
            }
            else if (member is FieldInfo)
            {
                ((FieldInfo)member).SetValue(this.obj, value);
            }
            else
            {
                throw new NotSupportedException();
            }

            func(value);

            return this;
        }

        public T Value { get => this.obj; }
    }
}
