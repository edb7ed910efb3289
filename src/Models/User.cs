/*
 * Holds a user record stored in the user SQLite table and filled from a UserDto. The first name,
 * last name, email and phone setters raise PropertyChanged only when the value actually changes,
 * so bound views refresh without redundant notifications. Clone gives an independent copy with the
 * same stored values.
 */
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using SQLite;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RapidServiceRequest.Models
{
    [Table("user")]
    public class User : IID, IFromDto<User, UserDto>, INotifyPropertyChanged
    {
        private string firstName;
        private string lastName;
        private string email;
        private string phone;

        /// <summary>
        /// Not auto-incremented; the key comes from the DTO.
        /// </summary>
        [PrimaryKey, Column("user_id")]
        public int UserID { get; set; }

        [Column("first_name")]
        public string FirstName
        {
            get
            {
                return firstName;
            }

            set
            {
                // String equality here is ordinal, so changing only the case of the text still
                // notifies.
                if (firstName == value)
                {
                    return;
                }

                firstName = value;
                OnPropertyChanged();
            }
        }

        [Column("last_name")]
        public string LastName
        {
            get
            {
                return lastName;
            }

            set
            {
                if (lastName == value)
                {
                    return;
                }

                lastName = value;
                OnPropertyChanged();
            }
        }

        [Column("email")]
        public string Email
        {
            get
            {
                return email;
            }

            set
            {
                if (email == value)
                {
                    return;
                }

                email = value;
                OnPropertyChanged();
            }
        }

        [Column("phone")]
        public string Phone
        {
            get
            {
                return phone;
            }

            set
            {
                if (phone == value)
                {
                    return;
                }

                phone = value;
                OnPropertyChanged();
            }
        }

        [Column("authorization")]
        public string Authorization { get; set; }

        [Column("username")]

        public string Username { get; set; }

        [Column("country_code")]
        public string CountryCode { get; set; }

        /// <summary>
        /// Exposes UserID through IID; [Ignore] keeps it from becoming a second column.
        /// </summary>
        [Ignore]
        public int ID => UserID;

        /// <summary>
        /// Copies the DTO onto this instance through the notifying setters, so changed fields raise
        /// PropertyChanged. Username is left untouched, and CountryCode is always reset to an empty
        /// string.
        /// </summary>
        public User CreateFromDto(UserDto dto)
        {
            UserID = dto.UserID;
            FirstName = dto.FirstName;
            LastName = dto.LastName;
            Email = dto.Email;
            Phone = dto.Phone;
            Authorization = dto.Authorization;
            CountryCode = "";

            return this;
        }

        /// <summary>
        /// The copy carries no PropertyChanged subscribers; its field setters raise events only for
        /// its own listeners.
        /// </summary>
        public User Clone()
        {
            return new User()
            {
                UserID = UserID,
                FirstName = FirstName,
                LastName = LastName,
                Email = Email,
                Phone = Phone,
                Authorization = Authorization,
                Username = Username,
                CountryCode = CountryCode
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters above need no
        /// string literals.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
