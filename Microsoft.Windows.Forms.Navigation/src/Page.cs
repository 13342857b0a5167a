using System;
using System.Windows.Forms;

namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// One wizard page. The Frame that shows it raises PageEnter when the page becomes current and
	/// calls OnPageLeave when another page replaces it.
	/// </summary>
	public class Page : UserControl
	{
		protected string mTitle = String.Empty;
		protected string mDescription = String.Empty;
		protected string mButton2Text = String.Empty;
		protected bool mIsLastPage = false;

		public event PageEventHandler PageEnter;
		public event PageEventHandler PageLeave;

		/// <summary>
		/// The nearest Frame holding this page, or null while the page is not hosted.
		/// </summary>
		public Frame Frame
		{
			get
			{
				Control parent = Parent;
				while (parent != null && !(parent is Frame))
				{
					parent = parent.Parent;
				}
				return (Frame)parent;
			}
		}

		public string Title
		{
			get { return mTitle; }
		}

		public bool IsLastPage
		{
			get { return mIsLastPage; }
			set { mIsLastPage = value; }
		}

		/// <summary>
		/// Whether the page scrolls when its content is larger than the frame (None: it does not).
		/// </summary>
		public ScrollBars ScrollBars
		{
			get { return AutoScroll ? ScrollBars.Both : ScrollBars.None; }
			set { AutoScroll = value != ScrollBars.None; }
		}

		/// <summary>
		/// Goes to the frame's page of this type, made on first use.
		/// </summary>
		public void Go(Type pageType)
		{
			Go(Frame.GetPage(pageType));
		}

		public virtual void Go(Page page)
		{
			Frame.Go(page);
		}

		/// <summary>
		/// Moves on from this page; false keeps the wizard where it is.
		/// </summary>
		public virtual bool GoNextPage()
		{
			return false;
		}

		public virtual void OnPageEnter(PageEventArgs e)
		{
			if (PageEnter != null)
			{
				PageEnter(this, e);
			}
		}

		public virtual void OnPageLeave(PageEventArgs e)
		{
			if (PageLeave != null)
			{
				PageLeave(this, e);
			}
		}
	}
}
