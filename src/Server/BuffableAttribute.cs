/*
 * Marks a field or property as buffable, optionally tagged with a buff part category; the
 * parameterless form leaves Category at its default.
 */
using UnityEngine;
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BuffableAttribute : Attribute
    {
        public BuffPartCategoriesEn Category;

        public BuffableAttribute()
        {
        }

        public BuffableAttribute(BuffPartCategoriesEn category)
        {
            Category = category;
        }
    }
}
