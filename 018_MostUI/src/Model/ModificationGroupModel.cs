/*
 * A modification group entry whose Type is derived from its Name rather than stored.
 */
using Most.Configuration.Model;
using static Most.Modification.Model.Group;

namespace Most.UI.Model
{
    public class ModificationGroupModel : ModificationItemModel
    {
        /// <summary>
        /// The base item is built with 0 as its second argument.
        /// </summary>
        public ModificationGroupModel(Item item) : base(item, 0)
        {
        }

        public long TotalCount { get; set; }

        public bool IsActive => true;

        /// <summary>
        /// Parsed lazily from Name on first read and then cached. A name that does not match a Type
        /// member becomes Type.Unknown rather than throwing.
        /// </summary>
        private Type? _type;
        public Type Type
        {
            get
            {
                if (!_type.HasValue)
                {
                    if (System.Enum.TryParse(Name, out Type type))
                    {
                        _type = type;
                    }
                    else
                    {
                        _type = Type.Unknown;
                    }
                }
                return _type.Value;
            }
           
        }
    }
}
