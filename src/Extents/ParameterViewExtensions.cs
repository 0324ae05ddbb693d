/*
 * Reports whether an incoming component parameter is present and differs from the given value by
 * the type's default equality comparer; an absent parameter counts as unchanged.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;

namespace Blazor.ManagedGraphics.Extents
{
    public static class ParameterViewExtensions
    {
        public static bool DidParameterChange<T>(this ParameterView parameters, string parameterName, T parameterValue)
        {
            return parameters.TryGetValue(parameterName, out T? currentParameterValue)
                    && !EqualityComparer<T>.Default.Equals(currentParameterValue, parameterValue);
        }
    }
}
