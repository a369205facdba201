using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;

namespace Cyletec.NDI.UI
{
    /// <summary>
    /// A utility class that dynamically generate <see cref= "DataTemplate"/> and will be
    /// used by the UI framework to interpret and initialize UI Controls.
    /// </summary>
    public class DataTemplateManager
    {
        /// <summary>
        /// Shared across the process. A view-model type registers only once, and a second call with
        /// a different view is ignored.
        /// </summary>
        private static readonly HashSet<Type> RegisteredTypes = new HashSet<Type>();

        /// <summary>
        /// <para>
        /// Creates a <see cref= "DataTemplate"/> that associates a <see cref= "DataType"/>
        /// with a user control.
        /// </para>
        /// <example>
        /// <para>For example, by calling <code>DataTemplateManager.RegisterTemplate
        /// &lt;SampleViewModel, SampleView&gt;();<code/></para>
        /// <para>A new <see cref= "DataTemplate"/> will be generated and added to the 
        /// application's resource dictionary. It will have value equines to 
        /// </para>
        /// <para>
        /// <code>
        /// // assuming namespaces of SampleViewModel and SampleView are namespace1 and
        /// // namespace2
        /// &lt;DataTemplate DataType="{x:Type namespace1:SampleViewModel}"&gt;
        ///     &lt;namespace2:SampleView /&gt;
        /// &lt;/DataTemplate&gt;
        /// </code>
        /// </para>
        /// <para>
        /// The UI Framework will then use this information to automatically inflate
        /// an instance of <see cref= "SampleView"/> associated with each type of
        /// <see cref= "SampleViewModel"/>
        /// </para>
        /// </example>
        /// </summary>
        /// <typeparam name="TViewModel">Type of View Model</typeparam>
        /// <typeparam name="TView">Assocaited Type of View</typeparam>
        public static void RegisterTemplate<TViewModel, TView>()
        {
            RegisterTemplate(typeof(TViewModel), typeof(TView));
        }

        /// <summary>
        /// <para>
        /// Creates a <see cref= "DataTemplate"/> that associates a <see cref= "DataType"/>
        /// with a user control.
        /// </para>
        /// <example>
        /// <para>For example, by calling 
        /// <code>RegisterTemplate(typeof(SampleViewModel), typeof(SampleView));<code/>
        /// </para>
        /// <para>A new <see cref= "DataTemplate"/> will be generated and added to the 
        /// application's resource dictionary. It will have value equines to 
        /// </para>
        /// <para>
        /// <code>
        /// // assuming namespaces of SampleViewModel and SampleView are namespace1 and
        /// // namespace2
        /// &lt;DataTemplate DataType="{x:Type namespace1:SampleViewModel}"&gt;
        ///     &lt;namespace2:SampleView /&gt;
        /// &lt;/DataTemplate&gt;
        /// </code>
        /// </para>
        /// <para>
        /// The UI Framework will then use this information to automatically inflate
        /// an instance of <see cref= "SampleView"/> associated with each type of
        /// <see cref= "SampleViewModel"/>
        /// </para>
        /// </example>
        /// </summary>
        /// <param name="viewModelType">Type of View Model</param>
        /// <param name="viewType">Assocaited Type of View</param>
        public static void RegisterTemplate(Type viewModelType, Type viewType)
        {
            // With no Application, for example in a designer or test host, nothing is registered,
            // so the type can still be registered later.
            if (RegisteredTypes.Contains(viewModelType) || Application.Current == null)
                return;

            var template = CreateTemplate(viewModelType, viewType);
            // The key is the template's DataTemplateKey, so WPF applies it implicitly to any
            // content of that view-model type. Adding a key that already exists throws.
            Application.Current.Resources.Add(template.DataTemplateKey, template);
            RegisteredTypes.Add(viewModelType);
        }

        /// <summary>
        /// Utility function to generate a <see cref= "DataTemplate"/> that can be 
        /// inserted into the resource dictionary
        /// </summary>
        /// <param name="viewModelType">Associative View Model Type</param>
        /// <param name="viewType">Assocaited Type of View</param>
        /// <returns>Generated <see cref= "DataTemplate"/>.</returns>
        private static DataTemplate CreateTemplate(Type viewModelType, Type viewType)
        {
            // The template refers to types by short name only, under the prefixes vm and v. The
            // two namespace arguments are not used by the format string; namespaces come from the
            // mappings below.
            var xaml = string.Format(
                    "<DataTemplate DataType=\"{{x:Type vm:{0}}}\"><v:{1} /></DataTemplate>",
                    viewModelType.Name,
                    viewType.Name,
                    viewModelType.Namespace,
                    viewType.Namespace
                );

            // An empty XamlTypeMapper is built so the vm and v prefixes can be tied to the CLR
            // namespace and assembly of each type.
            var context = new ParserContext();
            context.XamlTypeMapper = new XamlTypeMapper(new string[0]);

            context.XamlTypeMapper.AddMappingProcessingInstruction("vm",
                viewModelType.Namespace, viewModelType.Assembly.FullName);

            context.XamlTypeMapper.AddMappingProcessingInstruction("v",
                viewType.Namespace, viewType.Assembly.FullName);

            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            // Each prefix maps to a namespace URI with the same name, which the mapping
            // instructions above resolve to the types.
            context.XmlnsDictionary.Add("vm", "vm");
            context.XmlnsDictionary.Add("v", "v");

            return (DataTemplate)XamlReader.Parse(xaml, context);
        }
    }
}
