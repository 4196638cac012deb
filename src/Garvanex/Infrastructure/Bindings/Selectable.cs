/*
 * A value paired with a selection flag, both raising change notifications.
 */
namespace Garvanex.Infrastructure.Bindings;

public class Selectable<T> : PropertyChangedNotifier
{
    private bool _isSelected;
    private T _value;

    public Selectable(T value)
    {
        _value = value;
    }

    public T Value
    {
        get => _value;
        set => SetProperty(ref _value, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }
}
