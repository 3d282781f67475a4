/*
 * Holds the settings for creating a game object: template, name, parent, position, rotation and a
 * disabled flag. Each is a serializable property that raises PropertyChanged only when its value
 * really changes. Equality, hashing and the == and != operators all rest on one comparison of
 * Template, Parent Id, Name and Disabled, so two settings that differ only in Position or Rotation
 * count as equal.
 */
using System.ComponentModel;
using Ixtarex.Util;

namespace Ixtarex.Engine {
    internal class GameObjectCreationSettings : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        private string template;
        [Serialize]
        internal string Template {
            get { return template; }
            set {
                if ( template != value ) {
                    template = value;
                    OnPropertyChanged( "Template" );
                }
            }
        }

        private string name;
        [Serialize]
        internal string Name {
            get { return name; }
            set {
                if ( name != value ) {
                    name = value;
                    OnPropertyChanged( "Name" );
                }
            }
        }

        private UnresolvedGameObject parent;
        [Serialize]
        internal UnresolvedGameObject Parent {
            get { return parent; }
            set {
                // object.Equals treats two nulls as equal and otherwise defers to the value's own
                // Equals, so assigning an equal parent raises no event.
                if ( !Equals( value, parent ) ) {
                    parent = value;
                    OnPropertyChanged( "Parent" );
                }
            }
        }

        private Vector3 position;
        [Serialize]
        internal Vector3 Position {
            get { return position; }
            set {
                // Same check as Parent: an equal position raises no event, even though Position
                // plays no part in equality below.
                if ( !Equals( value, position ) ) {
                    position = value;
                    OnPropertyChanged( "Position" );
                }
            }
        }

        private Quaternion rotation;
        [Serialize]
        internal Quaternion Rotation {
            get { return rotation; }
            set {
                if ( !Equals( value, rotation ) ) {
                    rotation = value;
                    OnPropertyChanged( "Rotation" );
                }
            }
        }

        private bool disabled;
        [Serialize]
        internal bool Disabled {
            get { return disabled; }
            set {
                if ( disabled != value ) {
                    disabled = value;
                    OnPropertyChanged( "Disabled" );
                }
            }
        }

        public static bool operator ==( GameObjectCreationSettings lcs, GameObjectCreationSettings rcs ) {
            // Parent is matched by Id, so two different parent references with the same Id count
            // as equal here.
            return lcs.Template == rcs.Template && lcs.Parent.Id == rcs.Parent.Id && lcs.Name == rcs.Name && lcs.Disabled == rcs.Disabled;
        }

        public static bool operator !=( GameObjectCreationSettings lcs, GameObjectCreationSettings rcs ) {
            return !( lcs == rcs );
        }

        public override bool Equals( object obj ) {
            // The type test runs before the cast, so an object of another type gives false instead
            // of throwing.
            return obj != null && obj is GameObjectCreationSettings && this == ( GameObjectCreationSettings )obj;
        }

        public bool Equals( GameObjectCreationSettings v ) {
            return this == v;
        }

        /// <summary>
        /// Hashes only the fields that equality compares, so Position and Rotation are ignored.
        /// Null Template, Name or Parent throws.
        /// </summary>
        public override int GetHashCode() {
            // Starts at 17 and folds each field in as hash * 23 + fieldHash, in the same order
            // that the == operator compares them.
            var hash = 17;
            hash = hash * 23 + Template.GetHashCode();
            hash = hash * 23 + Parent.Id.GetHashCode();
            hash = hash * 23 + Name.GetHashCode();
            hash = hash * 23 + Disabled.GetHashCode();
            return hash;
        }

        protected void OnPropertyChanged( string propertyName ) {
            // With no subscribers this is a no-op; the argument is the property name that each
            // setter passes.
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
