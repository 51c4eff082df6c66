/*
 * Maps one record of the WebUserController view and update target onto a class whose DataField
 * attributes each bind a column to a private backing field. No setter assigns its field directly:
 * each hands the column name and a reference to the field to the inherited SetField. The session
 * constructor passes an ISession to the base, while the parameterless one does not.
 */
using Garranix.Data.Mapping;
using Garranix.Data;

namespace Ixririo.Base.Data.Entities
{
    /// <summary>
    /// The same name is given as View for reads and as Update for writes.
    /// </summary>
    [Source(View = "WebUserController", Update = "WebUserController")]
    public class WebUserController : BaseEntity
    {
        public WebUserController()
        {
        }

        public WebUserController(ISession session) : base(session)
        {
        }

        private int _ID;
        /// <summary>
        /// Identity and PrimaryKey are both set, so ID is the row key and is marked as generated by
        /// the store.
        /// </summary>
        [DataField(FieldName = "ID", MemberName = "_ID", Identity = true, PrimaryKey = true)]
        public int ID
        {
            get { return _ID; }
            set
            {
                // This string must match the FieldName in the attribute above; it names the
                // column, which here equals the property name.
                SetField("ID", ref _ID, value);
            }
        }

        private int _UserRole;
        [DataField(FieldName = "UserRole", MemberName = "_UserRole")]
        public int UserRole
        {
            get { return _UserRole; }
            set
            {
                SetField("UserRole", ref _UserRole, value);
            }
        }

        private int _Controller;
        [DataField(FieldName = "Controller", MemberName = "_Controller")]
        public int Controller
        {
            get { return _Controller; }
            set
            {
                SetField("Controller", ref _Controller, value);
            }
        }

        private bool _IsLogicReplaced;
        [DataField(FieldName = "IsLogicReplaced", MemberName = "_IsLogicReplaced")]
        public bool IsLogicReplaced
        {
            get { return _IsLogicReplaced; }
            set
            {
                SetField("IsLogicReplaced", ref _IsLogicReplaced, value);
            }
        }

        /// <summary>
        /// Kept as a plain int next to the IsLogicReplaced flag, and no code in this class links
        /// the two values.
        /// </summary>
        private int _ReplacementLogic;
        [DataField(FieldName = "ReplacementLogic", MemberName = "_ReplacementLogic")]
        public int ReplacementLogic
        {
            get { return _ReplacementLogic; }
            set
            {
                SetField("ReplacementLogic", ref _ReplacementLogic, value);
            }
        }

        private bool _IsActive;
        [DataField(FieldName = "IsActive", MemberName = "_IsActive")]
        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                SetField("IsActive", ref _IsActive, value);
            }
        }
    }
}
