/*
 * Flattens a FlexiCapture field tree into its leaf fields, depth first in child and item order. It
 * recurses through class, table and repeating-group containers. Any field that matches no
 * container case is yielded as itself.
 */
using System;
using System.Collections.Generic;
using ABBYY.FlexiCapture;

namespace BelriVo.FlexiCapture.Common.Extensions
{
    public static class FieldExtensions
    {
        public static IEnumerable<IField> GeAllSubFields(this IField field)
        {
            if (field == null) throw new ArgumentNullException(nameof(field));
            switch (field)
            {
                // A group-in-child field yields a single null entry and nothing else, so callers
                // enumerating results must allow for null.
                case {Type: TExportFieldType.EFT_GroupInChild}:
                {
                    yield return null;
                    yield break;
                }
                // Class or table fields with no Items but with Children recurse into the children.
                // A class that has Items skips this case and is handled by the next one.
                case {Type: TExportFieldType.EFT_Class or TExportFieldType.EFT_Table} when field.Items == null && field.Children != null:
                {
                    foreach (var child in field.Children)
                    {
                        foreach (var subChild in GeAllSubFields(child))
                        {
                            yield return subChild;
                        }
                    }
                    yield break;
                }
                case {Type: TExportFieldType.EFT_Class or TExportFieldType.EFT_RepeatingGroup}:
                {
                    if (field.Items != null)
                    {
                        foreach (IField item in field.Items)
                        {
                            foreach (var subChild in GeAllSubFields(item))
                            {
                                yield return subChild;
                            }
                        }
                        yield break;
                    }

                    // A class or repeating group whose Items is null falls out of the switch and
                    // is yielded as a leaf. An example is a class with neither items nor children.
                    break;
                }
            }

            yield return field;
        }
    }
}
