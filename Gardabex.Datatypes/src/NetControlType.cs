namespace Gardabex.Datatypes {
    public partial class Constants {
    /// <summary>
    /// Tipos de Control ASP.Net asociados a datos extendidos de un caso.
    /// </summary>
    public enum NetControlType {
        /// <summary>
        /// Textbox control.
        /// </summary>
        TextBox = 1,
        /// <summary>
        /// ComboBox control.
        /// </summary>
        DropDownList = 2,
        /// <summary>
        /// Calendar control.
        /// </summary>
        CalendarControl = 3,
        /// <summary>
        /// RadioButtonList control.
        /// </summary>
        RadioButtonList = 4,
        /// <summary>
        /// CheckBoxList control.
        /// </summary>
        CheckboxList = 5,
        /// <summary>
        /// TextArea control.
        /// </summary>
        MultiLineTextbox = 6
    }
    }
}
