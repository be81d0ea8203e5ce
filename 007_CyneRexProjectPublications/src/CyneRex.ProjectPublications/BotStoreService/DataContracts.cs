/*
 * Two record types carry bot and sale data through an XML web service. XmlSerializer maps each
 * public property to an element, in the fixed sequence set by its Order value. Each setter stores
 * the value in a private backing field and then raises PropertyChanged with that property's name.
 * The backing fields are the only state. The serializer, UI bindings and other callers all go
 * through the setters, so every assignment fires a notification, including the ones made while
 * deserializing.
 */
namespace CyneRex.ProjectPublications.BotStoreServiceReference {
    /// <summary>
    /// BotInfo holds one bot record as seven elements in the order Id, Name, FileName, Created,
    /// Modified, Comment, Size. It declares no constructor, so it keeps the implicit public
    /// parameterless one that XmlSerializer needs. The XmlType namespace must match the namespace
    /// of the service's messages, or the elements will not map onto these properties.
    /// </summary>
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [global::System.Diagnostics.DebuggerStepThrough()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [global::System.SerializableAttribute()]
    public class BotInfo : object, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// These fields are the object's whole state. No setter compares the old value with the new
        /// one, so assigning the same value again still raises PropertyChanged.
        /// </summary>
        private int IdField;
        private string NameField;
        private string FileNameField;
        private global::System.DateTime CreatedField;
        private global::System.DateTime ModifiedField;
        private string CommentField;
        private int SizeField;
        
        /// <summary>
        /// Handlers receive the record as sender and the changed property's name. With no
        /// subscribers this event is null, and RaisePropertyChanged then does nothing.
        /// </summary>
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Order fixes this element's position in the XML sequence. XmlSerializer rejects a type
        /// where some serialized members carry Order and others do not, so any new property needs
        /// its own Order, continuing after 6.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int Id {
            // NoInlining keeps each accessor a separate call, so the JIT never folds it into its
            // caller.
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.IdField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.IdField = value;
                // This literal must match the property name exactly. If the property is renamed
                // without this string, listeners filtering on "Id" stop seeing its changes.
                this.RaisePropertyChanged("Id");
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Name {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.NameField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.NameField = value;
                // Name is a reference type, so an element absent from incoming XML leaves it null
                // rather than empty.
                this.RaisePropertyChanged("Name");
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string FileName {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.FileNameField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.FileNameField = value;
                this.RaisePropertyChanged("FileName");
            }
        }
        
        /// <summary>
        /// DateTime is a value type, so a missing Created element leaves DateTime.MinValue here,
        /// not null.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public global::System.DateTime Created {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.CreatedField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.CreatedField = value;
                this.RaisePropertyChanged("Created");
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public global::System.DateTime Modified {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.ModifiedField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.ModifiedField = value;
                this.RaisePropertyChanged("Modified");
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string Comment {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.CommentField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.CommentField = value;
                // Comment follows the same pattern: it is null when absent, and every assignment
                // notifies even if the text is unchanged.
                this.RaisePropertyChanged("Comment");
            }
        }
        
        /// <summary>
        /// Size is a plain int that is 0 when its element is absent; nothing here checks its range
        /// or sign.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int Size {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.SizeField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.SizeField = value;
                this.RaisePropertyChanged("Size");
            }
        }
        
        /// <summary>
        /// The delegate is copied into a local before the null check. That way, a handler removed
        /// on another thread between the check and the call cannot cause a NullReferenceException.
        /// The method is protected so that subclasses can raise notifications for their own
        /// properties.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// SaleInfo holds one sale record as eight ordered elements. SubscriptionDueDate is its only
    /// member that can be null, and it follows the same field, setter and notification pattern as
    /// BotInfo.
    /// </summary>
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [global::System.Diagnostics.DebuggerStepThrough()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [global::System.SerializableAttribute()]
    public class SaleInfo : object, global::System.ComponentModel.INotifyPropertyChanged {
        
        private int IdField;
        private global::System.DateTime SaleDateTimeField;
        private string CustomerEmailField;
        /// <summary>
        /// Bots is kept as one opaque string; this class never parses it, so any inner structure is
        /// up to the callers.
        /// </summary>
        private string BotsField;
        /// <summary>
        /// Both flags default to false, which is also their value when the element is missing from
        /// the XML.
        /// </summary>
        private bool HasRefundField;
        private bool IsSubscriptionField;
        /// <summary>
        /// Wrapping DateTime in Nullable lets a sale carry no due date at all; the field starts out
        /// null.
        /// </summary>
        private global::System.Nullable<global::System.DateTime> SubscriptionDueDateField;
        private int ForProductsField;
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        [global::System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int Id {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.IdField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.IdField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        /// <summary>
        /// SaleDateTime is written as System.DateTime, which resolves to the same type as the
        /// global-qualified name used elsewhere, unless a nested System namespace shadows it.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public System.DateTime SaleDateTime {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.SaleDateTimeField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.SaleDateTimeField = value;
                // As with every setter here, the string passed on must be kept in step with the
                // property name by hand.
                this.RaisePropertyChanged("SaleDateTime");
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string CustomerEmail {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.CustomerEmailField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.CustomerEmailField = value;
                this.RaisePropertyChanged("CustomerEmail");
            }
        }

        [global::System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Bots {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.BotsField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.BotsField = value;
                this.RaisePropertyChanged("Bots");
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool HasRefund {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.HasRefundField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.HasRefundField = value;
                this.RaisePropertyChanged("HasRefund");
            }
        }
        
        [global::System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool IsSubscription {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.IsSubscriptionField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.IsSubscriptionField = value;
                this.RaisePropertyChanged("IsSubscription");
            }
        }
        
        /// <summary>
        /// IsNullable=true makes the serializer write a null value as an element marked
        /// xsi:nil="true" instead of leaving it out. It reads such an element back as null, so null
        /// survives a round trip.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public System.Nullable<System.DateTime> SubscriptionDueDate {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.SubscriptionDueDateField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.SubscriptionDueDateField = value;
                this.RaisePropertyChanged("SubscriptionDueDate");
            }
        }
        
        /// <summary>
        /// ForProducts closes the sequence at Order 7 and reads 0 when its element is missing.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public int ForProducts {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return this.ForProductsField;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                this.ForProductsField = value;
                this.RaisePropertyChanged("ForProducts");
            }
        }
        
        /// <summary>
        /// This is the same helper as in BotInfo. Each instance has its own event, so a handler on
        /// one record never sees changes to another.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
