/*
 * Fills a new T from the fields of a FlexiCapture document, using a dictionary that maps field
 * full names to property names. The string overload wraps each property name in a MappingConfig
 * and then calls the MappingConfig overload. For each entry, that overload finds the property by
 * exact name and the first field with the matching full name. It converts the field text through
 * ConverterHelper.TryConvertTo for the property type, and for DateTimeMappingConfig entries it can
 * also shift the hours and convert to UTC. A missing property or field, or a parse failure that is
 * not ignored, ends in FlexiCaptureInvalidProjectConfigurationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using ABBYY.FlexiCapture;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Helpers;

namespace BelriVo.FlexiCapture.Common.Mapping
{
    public static class DocumentExtensions
    {
        /// <summary>
        /// Every entry gets the same IgnoreParsingErrors value. UseDefaultValue stays false, so any
        /// unmatched field throws.
        /// </summary>
        public static T MapToClass<T>(this IDocument document, IDictionary<string, string> mappingDictionary,
            bool ignoreErrors = false) where T : class, new()
        {
            return MapToClass<T>(document,
                mappingDictionary.ToDictionary(pair => pair.Key,
                    pair => new MappingConfig {PropertyName = pair.Value, IgnoreParsingErrors = ignoreErrors}));
        }

        public static T MapToClass<T>(this IDocument document, IDictionary<string, MappingConfig> mappingDictionary)
            where T : class, new()
        {
            // The field list is built once and searched again for each mapping entry.
            var fields = document.Children.GeAllSubFields().ToList();

            var result = new T();

            foreach (var mappingPair in mappingDictionary)
            {
                // The name match is case-sensitive. A missing property throws even when a default
                // value is configured.
                var property = (result.GetType().GetProperties().FirstOrDefault(
                                   p => p.Name.Equals(mappingPair.Value.PropertyName,
                                       StringComparison.InvariantCulture))) ??
                               throw new
                                   FlexiCaptureInvalidProjectConfigurationException(
                                       "Invalid mapping in MapToClass method. Cannot fieFiled " + mappingPair.Key);

                // If several fields share the same full name, the first one wins. The null entries
                // of group-in-child fields match nothing.
                var field = fields.FirstOrDefault(f => f != null && f.FullName.Equals(mappingPair.Key,
                    StringComparison.InvariantCulture));

                if (field == null)
                {
                    if (mappingPair.Value.UseDefaultValue)
                    {
                        // This call is outside the try, so a DefaultValue that the property cannot
                        // accept fails without being wrapped.
                        property.SetValue(result, mappingPair.Value.DefaultValue);
                        continue;
                    }

                    throw new
                        FlexiCaptureInvalidProjectConfigurationException(
                            "Invalid mapping in MapToClass method. Cannot find IDocument field " + mappingPair.Key);
                }

                try
                {
                    // A null or empty field value leaves the property as new T() set it, with no
                    // error.
                    var documentValue = field.Value?.ToString();

                    if (!string.IsNullOrEmpty(documentValue))
                    {
                        var propertyType = property.PropertyType;

                        var tryConvertToMethodInfo =
                            typeof(ConverterHelper).GetMethod("TryConvertTo",
                                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

                        // If TryConvertTo is not found, converted stays null and the value is
                        // handled as a parse failure.
                        var tryConvertTo = tryConvertToMethodInfo?.MakeGenericMethod(propertyType);

                        // Invoke writes the out argument back into parameters[1].
                        var parameters = new object[] {documentValue, null};

                        var converted = tryConvertTo?.Invoke(null, parameters);

                        // Invoke returns a boxed bool, or null, so the check is written as a
                        // pattern.
                        if (converted is true)
                        {
                            property.SetValue(result, parameters[1]);
                        }
                        else
                        {
                            var message = $"Cannot parse '{documentValue}' to convert it to type {property.PropertyType}. ";

                            Serilog.Log.Logger.Error(message);

                            // The default for IgnoreParsingErrors is true, but the string overload
                            // passes ignoreErrors, which defaults to false.
                            if (!mappingPair.Value.IgnoreParsingErrors)
                                throw new ArgumentException(message);
                        }

                        // The shift is in whole or fractional hours. For example, 10:00 with
                        // TimeZoneDifference 2 becomes 12:00 before any UTC conversion. Only a parsed value
                        // is shifted; an ignored parse failure leaves the property alone.
                        if (converted is true && mappingPair.Value is DateTimeMappingConfig dateTimeMappingConfig && parameters[1] is DateTime dateTime)
                        {
                            if (dateTimeMappingConfig.TimeZoneDifference != 0)
                                dateTime = dateTime.AddHours(dateTimeMappingConfig.TimeZoneDifference);

                            if (dateTimeMappingConfig.ConvertToUtc)
                            {
                                // ToUniversalTime treats a value of Unspecified kind as local
                                // time.
                                property.SetValue(result, dateTime.ToUniversalTime());
                            }
                            else
                                property.SetValue(result, dateTime);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Every failure inside the try is rethrown with the field key and the property
                    // name, including conversion and reflection errors.
                    throw new FlexiCaptureInvalidProjectConfigurationException($"Cannot map field {mappingPair.Key} to property '{mappingPair.Value.PropertyName}'. Exception: {e}");
                }
            }

            return result;
        }
    }
}
