/*
 * Concatenates, in collection order, the leaf fields that the single-field GeAllSubFields yields
 * for each field of an IFields collection, including any null entries.
 */
using System.Collections.Generic;
using ABBYY.FlexiCapture;

namespace BelriVo.FlexiCapture.Common.Extensions
{
    public static class FieldsExtensions
    {
        public static IEnumerable<IField> GeAllSubFields(this IFields fields,bool useValueInsteadText =false)
        {
            foreach (IField field in fields)
            {
                foreach (var subField in field.GeAllSubFields())
                {
                    yield return subField;
                }
            }
        }
    }
}
