/*
 * Builds Infragistics data grid field layouts for entry editors from strongly typed lambda
 * expressions. Each FieldInfo overload turns one to four member-access lambdas into member names,
 * and FieldInfoBase joins them into a dotted binding path. It wraps that path in a FieldInfo
 * together with a grouping order, a resource key and a binding factory. The type-and-name layer
 * adds fixed TagType and Name fields, merges in the caller's extra fields, and passes the combined
 * dictionary to the shared layout builder, which derived editors call inside their
 * base-constructor arguments.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using De.Lantavo.Client.Common;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.Views
{
    /// <summary>
    /// Represents a lantavo entry editor core.
    /// </summary>
    public abstract class LantavoEntryEditorCore<TEntry> : LantavoEntryEditorCore
    {
        /// <summary>
        /// Called by constructors of derived classes.
        /// </summary>
        protected LantavoEntryEditorCore(string titleLocalizationKey, string name, FieldLayout layout)
            : base(titleLocalizationKey, name, layout)
        {
        }

        /// <summary>
        /// Supplies the entry type from the generic argument, so derived editors only pass their
        /// field dictionary; the non-generic overload does the actual layout work.
        /// </summary>
        protected static FieldLayout CreateDataGridFieldLayout(FieldInfoDictionary fieldInfoRestDictionary)
        {
            return CreateDataGridFieldLayout(typeof(TEntry), fieldInfoRestDictionary);
        }

        /// <summary>
        /// Single-level path: the member name that GetMemberName takes from the lambda is the whole
        /// binding path.
        /// </summary>
        protected static FieldInfo FieldInfo<T1>(byte groupingOrderNumber, string resourceKey, Func<string,BindingBase> bindingConstructor, Expression<Func<TEntry, T1>> expression)
        {
            return FieldInfoBase(groupingOrderNumber, resourceKey, bindingConstructor, LantavoNewToolsPortable.GetMemberName<TEntry, T1>(expression));
        }

        /// <summary>
        /// Each lambda contributes one path segment in argument order, so the first lambda must
        /// name the outer member and the second the member inside it.
        /// </summary>
        protected static FieldInfo FieldInfo<T1,T2>(byte groupingOrderNumber, string resourceKey, Func<string, BindingBase> bindingConstructor, Expression<Func<TEntry, T1>> expression1, Expression<Func<TEntry, T2>> expression2)
        {
            return FieldInfoBase(groupingOrderNumber, resourceKey, bindingConstructor, LantavoNewToolsPortable.GetMemberName<TEntry, T1>(expression1), LantavoNewToolsPortable.GetMemberName<TEntry, T2>(expression2));
        }

        protected static FieldInfo FieldInfo<T1, T2, T3>(byte groupingOrderNumber, string resourceKey, Func<string, BindingBase> bindingConstructor, Expression<Func<TEntry, T1>> expression1, Expression<Func<TEntry, T2>> expression2, Expression<Func<TEntry, T3>> expression3)
        {
            return FieldInfoBase(groupingOrderNumber, resourceKey, bindingConstructor, LantavoNewToolsPortable.GetMemberName<TEntry, T1>(expression1), LantavoNewToolsPortable.GetMemberName<TEntry, T2>(expression2), LantavoNewToolsPortable.GetMemberName<TEntry, T3>(expression3));
        }

        // Overloads with named levels, as the scan quality, stamp and scaling/placement editors call
        // them. The grid is read-only (AllowEdit false), so isEditable only documents the column.
        protected static FieldInfo FieldInfo<T1>(bool isEditable, Expression<Func<TEntry, T1>> firstLevelPropertyExpression, Func<string, BindingBase> createBindingForXamlFile = null)
        {
            // Forwards with grouping order 0 and no resource key; the binding factory stays null
            // unless the caller passes one.
            return FieldInfo<T1>(0, null, createBindingForXamlFile, firstLevelPropertyExpression);
        }

        protected static FieldInfo FieldInfo<T1, T2>(bool isEditable, Expression<Func<TEntry, T1>> firstLevelPropertyExpression, Expression<Func<TEntry, T2>> secondLevelPropertyExpression, Func<string, BindingBase> createBindingForXamlFile = null)
        {
            // Same defaults as the one-level form, with the two lambdas giving the outer and inner
            // path segments.
            return FieldInfo<T1, T2>(0, null, createBindingForXamlFile, firstLevelPropertyExpression, secondLevelPropertyExpression);
        }

        protected static FieldInfo FieldInfo<T1, T2, T3>(bool isEditable, Expression<Func<TEntry, T1>> firstLevelPropertyExpression, Expression<Func<TEntry, T2>> secondLevelPropertyExpression, Expression<Func<TEntry, T3>> thirdLevelPropertyExpression, Func<string, BindingBase> createBindingForXamlFile = null)
        {
            return FieldInfo<T1, T2, T3>(0, null, createBindingForXamlFile, firstLevelPropertyExpression, secondLevelPropertyExpression, thirdLevelPropertyExpression);
        }

        /// <summary>
        /// The four-level form has no named-level counterpart, so its callers must give the
        /// grouping order, resource key and binding factory explicitly.
        /// </summary>
        protected static FieldInfo FieldInfo<T1,T2,T3,T4>(byte groupingOrderNumber, string resourceKey, Func<string, BindingBase> bindingConstructor, Expression<Func<TEntry, T1>> expression1, Expression<Func<TEntry, T2>> expression2, Expression<Func<TEntry, T3>> expression3, Expression<Func<TEntry, T4>> expression4)
        {
            return FieldInfoBase(groupingOrderNumber, resourceKey, bindingConstructor, LantavoNewToolsPortable.GetMemberName<TEntry, T1>(expression1), LantavoNewToolsPortable.GetMemberName<TEntry, T2>(expression2), LantavoNewToolsPortable.GetMemberName<TEntry, T3>(expression3), LantavoNewToolsPortable.GetMemberName<TEntry, T4>(expression4));
        }

        private static FieldInfo FieldInfoBase(byte groupingOrderNumber, string resourceKey, Func<string, BindingBase> bindingConstructor, params string[] parts)
        {
            // Joins the segments with dots into a property path; for example, parts "Setting" and
            // "ImageDataFormat" become "Setting.ImageDataFormat".
            return new FieldInfo(groupingOrderNumber, resourceKey, bindingConstructor, String.Join(@".", parts));
        }
    }

    /// <summary>
    /// Represents a lantavo entry editor with type and name core.
    /// </summary>
    public abstract class LantavoEntryEditorWithTypeAndNameCore<TEntry> : LantavoEntryEditorCore<TEntry> where TEntry : ILantavoIdAndTagType
    {
        protected LantavoEntryEditorWithTypeAndNameCore(string resourceKeyForTitle, string entryTypeName, FieldLayout dataGridFieldLayout)
            : base(resourceKeyForTitle, entryTypeName, dataGridFieldLayout)
        {
        }
                
        /// <summary>
        /// Builds a layout whose first fields are TagType and Name, followed by the caller's
        /// fields; groupByTag becomes the TagType grouping order.
        /// </summary>
        protected static FieldLayout CreateDataGridFieldLayoutWithTypeAndName(FieldInfoDictionary fieldInfoRestDictionary, bool groupByTag = false)
        {
            // Expressions construction like lambdas
            //   x => x.TagType:
            var paramX = Expression.Parameter(typeof(TEntry), "x");
            // The parameter is cast to the interface so that the getter looked up on
            // ILantavoIdAndTagType applies to any TEntry.
            var memberExprBase0 = Expression.Convert(paramX, typeof(ILantavoIdAndTagType));
            // The getter is found by its accessor name on the interface, and Expression.Property
            // accepts that accessor MethodInfo to build x.TagType.
            var memberExpr0 = Expression.Property(memberExprBase0, typeof(ILantavoIdAndTagType).GetMethod("get_TagType", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null));
            var tagTypeLambdaExpression = Expression.Lambda<Func<TEntry, LantavoTagType>>(memberExpr0, paramX);
            //   x => x.DisplayName:
            var memberExprBase1 = Expression.Convert(paramX, typeof(ILantavoLocalizedDisplayName));
            // The same cast is needed for DisplayName, which comes from
            // ILantavoLocalizedDisplayName and not from the generic constraint.
            var memberExpr1 = Expression.Property(memberExprBase1, typeof(ILantavoLocalizedDisplayName).GetMethod("get_DisplayName", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null));
            // This lambda feeds the "Name" key, so that field's path comes from the DisplayName
            // expression rather than from a member called Name.
            var exceptionTypeNameLambdaExpression = Expression.Lambda<Func<TEntry, String>>(memberExpr1, paramX);

            // Convert.ToByte(true) is 1 and false is 0, so TagType gets grouping order 1 only when
            // groupByTag is set; Name always gets 0.
            FieldInfoDictionary fieldInfoDictionary = new FieldInfoDictionary {
                { "TagType", FieldInfo((byte)Convert.ToByte(groupByTag), null, PathBindingConstructor<NameForEnumBinding>(), tagTypeLambdaExpression) },
                { "Name", FieldInfo(0, null, PathBindingConstructor<DisplayNameBinding>(-1), exceptionTypeNameLambdaExpression) }
            };

            // This is an alias, not a copy: the caller's fields go into the dictionary that
            // already holds TagType and Name, so those two win on a key clash.
            FieldInfoDictionary allFieldInfoDictionary = fieldInfoDictionary;
            if (fieldInfoRestDictionary != null) {
                foreach (var item in fieldInfoRestDictionary) {
                    try {
                        // The catch relies on Add throwing ArgumentException for a key already
                        // present; the earlier entry stays and the loop moves on to the next item.
                        allFieldInfoDictionary.Add(item.Key, item.Value);
                    }
                    catch (ArgumentException) {
                        // Key is already present: either with a different FieldInfo or with the same one.
                        if (!ReferenceEquals(item.Value, allFieldInfoDictionary[item.Key]))
                        {
                            // A clash with a different FieldInfo is only traced as an error, not
                            // thrown, so the layout is still built, keeping the first FieldInfo.
                            LantavoTracer.TraceError(@"Field '{0}' cannot have FieldInfo '{1}' because it has FieldInfo '{2}' already.", item.Key, item.Value, allFieldInfoDictionary[item.Key]);
                        }
                        else
                        {
                            // Listing the very same FieldInfo instance twice changes nothing and
                            // only produces a warning.
                            LantavoTracer.TraceWarning(@"Field '{0}' has FieldInfo '{1}' already (i.e., it is specified more than once).", item.Key, item.Value);
                        }
                    }
                }
            }

            return CreateDataGridFieldLayout(allFieldInfoDictionary);
        }
    }
}
