namespace StatiGen.Core.Utils;

public static class ObjectExtensions
{
    /// <summary>
    /// Copies each property of source onto the writable property of the same name and type on target.
    /// </summary>
    public static T CopyPropertiesFrom<T>(this T target, object source)
    {
        foreach (var property in source.GetType().GetProperties())
        {
            var targetProperty = typeof(T).GetProperty(property.Name);
            if (targetProperty != null && targetProperty.CanWrite && targetProperty.PropertyType == property.PropertyType)
            {
                targetProperty.SetValue(target, property.GetValue(source));
            }
        }
        return target;
    }
}
