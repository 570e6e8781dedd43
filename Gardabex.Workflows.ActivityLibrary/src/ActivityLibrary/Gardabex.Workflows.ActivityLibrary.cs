/*
 * Provides workflow activities for a case-management process: two handlers that wait for the
 * CaseCreated and CaseUpdated events raised through ICaseManagementLocalService and store the
 * carried case through CaseDataAccess, and an activity that sends one email built from
 * designer-set properties. Each handler casts the incoming arguments to CaseEventArgs, does its
 * persistence in OnInvoked, and only then calls the base implementation, so a storage failure
 * stops the event from completing. Persistence errors are written to the console and the Windows
 * event log, then rethrown as GardabexException. A settings class exposes one shared, synchronized
 * instance.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using System.Workflow.Activities;
using System.Workflow.Activities.Rules;
using Gardabex.DataAccess;
using Gardabex.Datatypes;
using System.Net.Mail;
using Gardabex.Exceptions;

namespace Gardabex.Workflows.ActivityLibrary {
    /// <summary>
    /// Waits for the CaseCreated event on ICaseManagementLocalService and stores the new case
    /// before the event is passed on.
    /// </summary>
    public class HandleCaseOpenedEvent : HandleExternalEventActivity {
        [System.Diagnostics.DebuggerNonUserCode()]
        private void InitializeComponent() {
            this.Name = "HandleCaseOpenedEvent";
        }

        public HandleCaseOpenedEvent() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns a fixed event name that must match the CaseCreated event on the interface
        /// returned by InterfaceType, because the base activity finds the event to subscribe to
        /// through these two values.
        /// </summary>
        public override string EventName {
            get {
                return "CaseCreated";
            }
        }

        public override Type InterfaceType {
            get {
                // The name is not assembly-qualified, so Type.GetType searches only the calling
                // assembly and mscorlib, and returns null if the interface is found in neither.
                return Type.GetType("Gardabex.Workflows.ICaseManagementLocalService");
            }
        }

        protected override void OnInvoked(EventArgs e) {
            // The cast throws InvalidCastException if the event was raised with arguments of any
            // other type.
            CaseEventArgs ce = (CaseEventArgs)e;
            // Persisting first means the case inside e already carries its new IdTicket when
            // base.OnInvoked runs. If persistence throws, the base call is skipped.
            this.PersistCaseData(ce.Case);

            base.OnInvoked(e);
        }

        #region Private Methods

        /// <summary>
        /// Inserts the case and writes the id returned by CreateCaseData back into mycase.IdTicket,
        /// which changes the caller's object in place.
        /// </summary>
        private void PersistCaseData(CaseData mycase) {
            try {
                CaseDataAccess mydata = new CaseDataAccess();
                int ticketid = mydata.CreateCaseData(mycase);
                mycase.IdTicket = ticketid;
            } catch (Exception ex) {
                // The original message and stack trace are folded into one string, so the console
                // line, the event log entry and the new exception all carry the same details.
                string errMsg = "Persistence Problems on CreateCaseData, inner exception message: " + ex.Message + "\n " + ex.StackTrace.ToString();
                Console.WriteLine(errMsg);
                System.Diagnostics.EventLog.WriteEntry("Gardabex", errMsg,
                    System.Diagnostics.EventLogEntryType.Error);
                // The original exception is kept as the inner exception, so callers can still
                // inspect the underlying data-access failure.
                throw new GardabexException(errMsg, ex);
            }
        }

        #endregion
    }

    public class SendMailActivity : Activity {

        /// <summary>
        /// Each property is registered against SendMailActivity, so values assigned in the designer
        /// or in markup are stored per activity instance and read back by the wrappers below.
        /// </summary>
        public static DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(System.String), typeof(Gardabex.Workflows.ActivityLibrary.SendMailActivity));
        public static DependencyProperty SubjectProperty = DependencyProperty.Register("Subject", typeof(System.String), typeof(Gardabex.Workflows.ActivityLibrary.SendMailActivity));
        public static DependencyProperty BodyProperty = DependencyProperty.Register("Body", typeof(System.String), typeof(Gardabex.Workflows.ActivityLibrary.SendMailActivity));
        public static DependencyProperty IsBodyHtmlProperty = DependencyProperty.Register("IsBodyHtml", typeof(System.Boolean), typeof(Gardabex.Workflows.ActivityLibrary.SendMailActivity));

        #region Constructor


        public SendMailActivity()
            : base() {
                InitializeComponent();
        }

        #endregion

        #region properties

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Mail")]
        [Description("The email address the mail is being sent to. Gardabex Expressions are allowed, like [Case].[Email]")]
        public String To {
            get {
                return ((System.String)(base.GetValue(Gardabex.Workflows.ActivityLibrary.SendMailActivity.ToProperty)));
            }
            set {
                base.SetValue(Gardabex.Workflows.ActivityLibrary.SendMailActivity.ToProperty, value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Category("Mail")]
        [Description("The email subject. Gardabex Expressions are supported")]
        public String Subject {
            get {
                return ((System.String)(base.GetValue(Gardabex.Workflows.ActivityLibrary.SendMailActivity.SubjectProperty)));
            }
            set {
                base.SetValue(Gardabex.Workflows.ActivityLibrary.SendMailActivity.SubjectProperty, value);
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Mail")]
        [Description("The body of the email. Gardabex Expressions are supported")]
        public System.String Body {
            get {
                return ((System.String)(base.GetValue(Gardabex.Workflows.ActivityLibrary.SendMailActivity.BodyProperty)));
            }
            set {
                base.SetValue(Gardabex.Workflows.ActivityLibrary.SendMailActivity.BodyProperty, value);
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Mail")]
        [Description("Sets whether the body is in HTML format or not")]
        public System.Boolean IsBodyHtml {
            get {
                return ((System.Boolean)(base.GetValue(Gardabex.Workflows.ActivityLibrary.SendMailActivity.IsBodyHtmlProperty)));
            }
            set {
                base.SetValue(Gardabex.Workflows.ActivityLibrary.SendMailActivity.IsBodyHtmlProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Builds one message to a single recipient from the current property values and sends it
        /// synchronously. Because SmtpClient is created with its default constructor, the server
        /// host and port come from application configuration. The activity closes within this same
        /// call.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) {
            MailMessage message = new MailMessage();
            String myto = this.To;
            // MailAddress throws if To is null, empty or not a valid address, which faults the
            // activity before any send is attempted.
            message.To.Add(new MailAddress(myto));
            // The HTML flag is set alongside the body, so the same Body text is sent as either
            // HTML or plain text depending on IsBodyHtml.
            message.IsBodyHtml = this.IsBodyHtml;
            message.Subject = this.Subject;
            message.Body = this.Body;

            SmtpClient client = new SmtpClient();

            // Send blocks until the server accepts the message, and any SMTP error faults the
            // activity. The message is disposed either way.
            try {
                client.Send(message);
            } finally {
                message.Dispose();
            }

            // Returning Closed tells the runtime that the activity finished inside Execute, so no
            // further callbacks are scheduled for it.
            return ActivityExecutionStatus.Closed;
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        private void InitializeComponent() {
            this.Name = "SendMail";
        }

        #endregion
    }
}


namespace Gardabex.Workflows.ActivityLibrary.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        /// <summary>
        /// Synchronized wraps the single instance so that access from several threads is
        /// serialized, and Default returns this same object on every call.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}


namespace Gardabex.Workflow.ActivityLibrary {
    #region Using directives

    using Gardabex.Workflows;

    #endregion

    /// <summary>
    /// Works like HandleCaseOpenedEvent but for the CaseUpdated event: it stores the changed case
    /// together with the name of the user who made the change before letting the event complete.
    /// </summary>
    public class HandleCaseUpdatedEvent : HandleExternalEventActivity {

        #region Constructors

        public HandleCaseUpdatedEvent() {
            InitializeComponent();
        }

        #endregion

        #region Overriden Properties

        public override string EventName {
            get {
                return "CaseUpdated";
            }
        }

        /// <summary>
        /// The interface is resolved by its unqualified name on every read, with the same lookup
        /// rules as in HandleCaseOpenedEvent.
        /// </summary>
        public override Type InterfaceType {
            get {
                return Type.GetType("Gardabex.Workflows.ICaseManagementLocalService");
            }
        }

        #endregion

        #region Protected Methods

        protected override void OnInvoked(EventArgs e) {
            CaseEventArgs ce = (CaseEventArgs)e;

            // UserName is null when the arguments were built with the two-argument CaseEventArgs
            // constructor, and it is passed on unchanged.
            this.UpdateCaseData(ce.Case, ce.UserName);

            // The base call comes after the update, so an exception from UpdateCaseData means the
            // base handler never runs for this event.
            base.OnInvoked(e);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Failures are written to the console and to the Windows event log under "Gardabex", then
        /// rethrown as GardabexException with the original as the inner exception.
        /// </summary>
        private void UpdateCaseData(CaseData data, String user) {
            try {
                CaseDataAccess mydata = new CaseDataAccess();
                // Unlike the create path, nothing is returned or written back onto the case
                // object.
                mydata.UpdateCaseData(data, user);
            } catch (Exception ex) {
                string errMsg = "Persistence Problems on UpdateCaseData, inner exception message: " + ex.Message + "\n " + ex.StackTrace.ToString();
                Console.WriteLine(errMsg);
                System.Diagnostics.EventLog.WriteEntry("Gardabex", errMsg,
                    System.Diagnostics.EventLogEntryType.Error);
                throw new GardabexException(errMsg, ex);
            }
        }
        #endregion

        #region Component Designer generated code

        [System.Diagnostics.DebuggerNonUserCode()]
        private void InitializeComponent() {
            this.EventName = "CaseUpdated";
            this.InterfaceType = typeof(Gardabex.Workflows.ICaseManagementLocalService);
            this.Name = "HandleCaseUpdatedEvent";
        }

        #endregion


    }
}
