using System;
using Infragistics.WebUI.UltraWebGrid;
using LANNEVEL.BrariZo.Web.UI;

public partial class Filtering_Default : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		// Populate the URLs on hyperlink controls.
		if (!IsPostBack)
		{
			AddNewHyperLink.NavigateUrl += @"?id=" + Guid.Empty.ToString();
		}
	}

	protected void UltraWebGrid_InitializeRow(object sender, RowEventArgs e)
	{
		// If e.Data is null then this is the "Add New" row
		if (e.Data == null)
		{
			return;
		}

		e.Row.Cells.FromKey(@"Details").TargetURL = @"EditFilter.aspx?id=" + ((Filter)e.Data).ID.ToString();
		e.Row.Cells.FromKey(@"Details").Text = @"Edit Filter";
	}

	protected void UltraWebGrid_UpdateCell(object sender, CellEventArgs e)
	{
		FilteringService filteringService = new FilteringService();

		Guid filterGuid = (Guid)e.Cell.Row.Cells.FromKey(@"ID").Value;
		Filter filter = filteringService.GetFilterDetails(filterGuid);

		ObjectBinder.ApplyUpdatedCell(filter, e);

		filteringService.UpdateFilter(filter);
	}

	protected void UltraWebGrid_DeleteRow(object sender, RowEventArgs e)
	{
		FilteringService filteringService = new FilteringService();
		Guid filterGuid = (Guid)e.Row.Cells.FromKey(@"ID").Value;

		filteringService.DeleteFilter(filterGuid);
	}
	protected void UltraWebGrid_InitializeBand(object sender, BandEventArgs e)
	{
		// We need to do this to force the addition of the ChildBandRow in ObjectDataset.ConvertToDataSet.
		e.Band.ChildBandColumn = "invalid";
	}
}
