/*
 * An account entity whose [Source] attribute points TypeTable at the UserAccount view, and whose
 * [DataField] attributes give each column name and the private field behind it. Every setter goes
 * through BaseEntity.SetField. It adds the property's name to ChangedFields only when the new
 * value differs from the stored one, so setting LoginName to its current value records nothing.
 */
using Garranix.Data.Mapping;
using Garranix.Data;

namespace Ixririo.Base.Data.Entities
{
    /// <summary>
    /// A sign-in account. Password holds the MD5 of the password's UTF-8 bytes as lower-case hex
    /// text (see schema.sql).
    /// </summary>
    [Source(View = "UserAccount", Update = "UserAccount")]
    public class UserAccount : BaseEntity
    {
        public UserAccount()
        {
        }

        /// <summary>
        /// BaseEntity.Session holds the given session; the parameterless constructor leaves it
        /// null.
        /// </summary>
        public UserAccount(ISession session) : base(session)
        {
        }

        private int _ID;
        [DataField(FieldName = "ID", MemberName = "_ID", Identity = true, PrimaryKey = true)]
        public int ID
        {
            get { return _ID; }
            set
            {
                SetField("ID", ref _ID, value);
            }
        }

        private string _LoginName;
        [DataField(FieldName = "LoginName", MemberName = "_LoginName")]
        public string LoginName
        {
            get { return _LoginName; }
            set
            {
                SetField("LoginName", ref _LoginName, value);
            }
        }

        private string _Password;
        [DataField(FieldName = "Password", MemberName = "_Password")]
        public string Password
        {
            get { return _Password; }
            set
            {
                SetField("Password", ref _Password, value);
            }
        }
    }
}
