
<table>
<?ssf region CustomControls?>
    <tr><td><?ssf label?></td><td><?ssf control?></td></tr>
<?ssf endregion CustomControls?>
</table>
<?ssf region Groups?>
<asp:Panel ID="pnlGrp<?ssf grp.id?>" runat="server" GroupingText="<?ssf grp.label?>" ToolTip="<?ssf grp.tooltip?>">
    <table>
<?ssf region CustomControls?>
        <tr><td><?ssf label?></td><td><?ssf control?></td></tr>
<?ssf endregion CustomControls?>
    </table>
</asp:Panel>
<?ssf endregion Groups?>
