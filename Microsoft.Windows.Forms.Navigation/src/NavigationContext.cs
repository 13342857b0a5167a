namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// One entry of a frame's back stack: the page that was left and its title at that time.
	/// </summary>
	internal class NavigationContext
	{
		private Page page;
		private string pageText;

		public NavigationContext(Page page)
		{
			this.page = page;
			this.pageText = page.Title;
		}

		public Page Page
		{
			get { return page; }
		}

		public string PageText
		{
			get { return pageText; }
		}
	}
}
