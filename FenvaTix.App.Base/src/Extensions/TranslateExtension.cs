/*
 * XAML markup extension that binds a target property OneWay to the StringTableManager singleton's
 * indexer under Key, so each string is looked up by its key.
 */
using FenvaTix.Base.Student.Managers;

namespace FenvaTix.App.Base.Extensions;

[ContentProperty(nameof(Key))]
public class TranslateExtension : IMarkupExtension<BindingBase>
{
    public string Key { get; set; } = string.Empty;

    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        Binding binding = new Binding();

        binding.Mode         = BindingMode.OneWay;
        // Indexer path syntax: Key "Login" gives the path "[Login]".
        binding.Path         = "[" + Key + "]";
        binding.Source       = StringTableManager.Instance;

        return binding;
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
    {
        return ProvideValue(serviceProvider);
    }
}
