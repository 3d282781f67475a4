/*
 * Tracks the users seen in chat and the nickname each one last used. Incoming messages go through
 * OnChatMessageReceived, which matches senders by credential and adds unknown ones. It refreshes a
 * known user only when a newer message carries a different nickname. GetUserName resolves a
 * credential to a display name from the same list. Both classes pass on property-change
 * notifications from the objects they wrap by attaching this object's handlers to them.
 */
using System.ComponentModel;
using System.Linq;
using Ixtarex.OnlinePlatform;
using EngineOnline.OnlinePlatform;

namespace Ixtarex.Engine
{
    public class ChatUsersManager : INotifyPropertyChanged
    {
        private SynchronizationFriendlyList<UpdatedUser> users;
        public event PropertyChangedEventHandler PropertyChanged;

        public ChatUsersManager()
        {
            Users = new SynchronizationFriendlyList<UpdatedUser>();
        }

        public SynchronizationFriendlyList<UpdatedUser> Users 
        {
            get 
            {
                return users;
            }
            // Detaching from the old list first stops its notifications from reaching this
            // object's handlers after the swap; assigning the same list again is ignored, so
            // handlers are not attached twice.
            set
            {
                if (users != value)
                {
                    if (users != null)
                    {
                         users.PropertyChanged -= this.PropertyChanged;
                    }
                    this.users = value;
                    this.OnPropertyChanged("Users");
                    if (value != null)
                    {
                         value.PropertyChanged += this.PropertyChanged;
                    }
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }


        public bool OnChatMessageReceived(ChatMessage message)
        {
            bool DidNameChange = false;
            // Credentials are compared by their string form, so two distinct credential objects
            // with equal strings count as the same user.
            var user = Users.FirstOrDefault(x => (string)x.User.Credential == (string)message.Sender.Credential);
            if (user == null)
            {
                user = new UpdatedUser { User = message.Sender, LastMessageDate = message.DateSent };
                Users.Add(user);
            }
            else
            {
                // Older or same-time messages never change the entry. If the stored date is 10:00
                // with nickname A, a 10:05 message as B replaces the user and returns true. A
                // 10:05 message still as A leaves the stored date unchanged and returns false.
                if (message.DateSent > user.LastMessageDate)
                {
                    if (user.User.Nickname != message.Sender.Nickname)
                    {
                        user.User = message.Sender;
                        user.LastMessageDate = message.DateSent;
                        DidNameChange = true;
                    }
                }
            }

            return DidNameChange;
        }

        /// <summary>
        /// Never returns null: a known credential gives the stored nickname, otherwise the name
        /// carried in the message, otherwise an empty string.
        /// </summary>
        public string GetUserName(Credential cred, string usernameFromMessage)
        {
            string username = Users.FirstOrDefault(x => (string)x.User.Credential == (string)cred)?.User?.Nickname;

            // Username is still null? Yes? Then get from message - this could be a request for previous messages or a response to a request message
            if (username == null)
            {
                username = usernameFromMessage ?? "";
            }

            return username;
        }
    }




    public class UpdatedUser : INotifyPropertyChanged
    {
        private ChatUser user;
        public event PropertyChangedEventHandler PropertyChanged;
        private System.DateTimeOffset lastMessageDate;

        public ChatUser User 
        { 
            get
            {
                return user;
            }
            set
            {
                // Same swap pattern as Users: unhook the old user, store the new one, notify, then
                // hook the new one.
                if (user != value)
                {
                    if (user != null)
                    {
                        user.PropertyChanged -= this.PropertyChanged;
                    }
                    this.user = value;
                    this.OnPropertyChanged("User");
                    if (value != null)
                    {
                        value.PropertyChanged += this.PropertyChanged;
                    }
                }
            }
        }

        public System.DateTimeOffset LastMessageDate
        {
            get
            {
                return lastMessageDate;
            }
            set
            {
                if (lastMessageDate != value)
                {
                    lastMessageDate = value;
                    this.OnPropertyChanged("LastMessageDate");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
