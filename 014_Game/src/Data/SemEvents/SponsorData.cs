/*
 * Describes a sponsor row in a string-keyed table, holding texture paths, template paths and a
 * localized title key. It also has a static accessor for the table and for the row whose id is
 * "Default". Texture and template paths can be looked up by enum, because the enum member names
 * are matched to property names by reflection.
 */
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using System.Linq;

namespace Game.Data.SemEvents
{
    public class SponsorData : BaseData, GenericElement<string>
    {
        private static GameDataTableDict<string, SponsorData> _sponsorTable;
        public static GameDataTableDict<string, SponsorData> DataTable => _sponsorTable ?? (_sponsorTable = GameDatabase.FindDict<string, SponsorData>(nameof(SponsorData)));
        /// <summary>
        /// Null when the table is missing or has no row with that id.
        /// </summary>
        public static SponsorData Default => DataTable?.FirstOrDefault(d => d.Id == nameof(Default)); // "Default"

        public string Id { get; set; }
        public string CalendarBG { get; set; } = string.Empty;

        public string BillboardIcon { get; set; } = string.Empty;

        public string Logo { get; set; } = string.Empty;

        public string Banner { get; set; } = string.Empty;
        public string Flag { get; set; } = string.Empty;
        /// <summary>
        /// Gives an empty string when there is no title key.
        /// </summary>
        public string Title => TitleId?.LocString() ?? "";
        public string TitleId { get; set; } 
        
        public string FlagTemplate { get; set; } = string.Empty;
        public string TycoonCarTemplate { get; set; } = string.Empty;

        public enum SponsorTextureId { BillboardIcon, Logo, Banner, Flag, None }
        public enum SponsorTemplateId { FlagTemplate, TycoonCarTemplate, None, CarExhaustTraffic }

        public string GetTexturePath(SponsorTextureId type) 
        {
            // The enum name is used as a property name, so a name with no matching public property
            // returns null, as does a property whose value is not a string.
            var propInfo = typeof(SponsorData).GetProperty(type.ToString());
            return propInfo?.GetValue(this) as string;
        }

        public string GetTemplatePath(SponsorTemplateId type)
        {
            // Same reflection lookup as GetTexturePath, applied to the template enum's member
            // names.
            var propInfo = typeof(SponsorData).GetProperty(type.ToString());
            return propInfo?.GetValue(this) as string;
        }
    }
}
