namespace Gardabex.Datatypes {
    /// <summary>
    /// Tipos de Control ASP.Net asociados a datos extendidos de un caso.
    /// </summary>
    public enum NetControlType {
        /// <summary>
        /// Textbox control.
        /// </summary>
        Textbox = 1,
        /// <summary>
        /// ComboBox control.
        /// </summary>
        ComboBox = 2,
        /// <summary>
        /// Calendar control.
        /// </summary>
        Calendar = 3,
        /// <summary>
        /// RadioButtonList control.
        /// </summary>
        RadioButtonList = 4,
        /// <summary>
        /// CheckBoxList control.
        /// </summary>
        CheckBoxList = 5,
        /// <summary>
        /// TextArea control.
        /// </summary>
        TextArea = 6
    }
}
