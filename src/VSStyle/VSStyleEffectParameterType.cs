/*
 * Three effect parameter types, numbered Int 0, Float 1 and String 2.
 */
using System;

namespace Ralleria.VOCALOID.VSStyle
{
    public enum VSStyleEffectParameterType
    {
        Int = 0,
        Float,
        String,
    }
}
