/*
 * Carries one key/value data item with optional numeric fields and free-text extras.
 * LocationCoordinates parses Misc1 as an "x,y" pair on demand and caches the first successful
 * result. ToAutoCompleteItem wraps the item so it can be offered as an auto-complete suggestion.
 */
using Newtonsoft.Json;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Views.AutoSuggest;
using System;

namespace RapidServiceRequest.Dto
{
    public class UiSettingUniversalDataDto
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public decimal? Count { get; set; }
        public decimal? Multiplier { get; set; }
        public decimal? Total { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public string Hint { get; set; }

        public string Misc1 { get; set; }
        public string Misc2 { get; set; }
        public string Misc3 { get; set; }

        [JsonIgnore]
        public bool IsFromManualInput { get; set; }

        /// <summary>
        /// Cache for the parsed pair; it stays null while parsing fails, so each get parses Misc1
        /// again.
        /// </summary>
        private (double LocationX, double LocationY)? locationCoordinates = null;
        public (double LocationX, double LocationY)? LocationCoordinates
        {
            get
            {
                if (locationCoordinates.HasValue)
                {
                    return locationCoordinates;
                }

                // check if Misc1 has coordinates separated with comma, if yes, convert and return
                if (Misc1.IsNullOrWhitespace())
                {
                    return null;
                }

                // For Misc1 "12.5,-3.25,x" the split gives three parts, and only the first two are
                // parsed, giving (12.5, -3.25). Once cached, later changes to Misc1 are not
                // reflected.
                var coordinatesSplitted = Misc1.Split(',');
                if (coordinatesSplitted.Length < 2)
                {
                    return null;
                }

                if (!double.TryParse(coordinatesSplitted[0], out var locationX) || !double.TryParse(coordinatesSplitted[1], out var locationY))
                {
                    return null;
                }

                locationCoordinates = (locationX, locationY);
                return locationCoordinates;
            }
        }

        /// <summary>
        /// Value is used as both the display text and the query text, the item itself becomes the
        /// selection object, and items from manual input request the default icon.
        /// </summary>
        public AutoCompleteItem ToAutoCompleteItem()
        {
            return new AutoCompleteItem(
                displayText: Value,
                queryText: Value,
                selectionObject: this,
                useDefaultIcon: IsFromManualInput);
        }
    }
}
