using System;
using System.Windows.Forms;

namespace Microsoft.Windows.Forms.Navigation
{
	/// <summary>
	/// Hosts wizard pages. Every page shown stays in the panel that is Controls[0], hidden while
	/// another is current, so going to a page type again reuses the same page. Pages left by Go
	/// are kept on a back stack for GoBack.
	/// </summary>
	public class Frame : WizardControl
	{
		private Panel mPagePanel = new Panel();
		private NavigationStack mBackStack = new NavigationStack();
		private Page mHomePage;
		private Page mCurrentPage;

		public event NavigateEventHandler Navigate;

		public Frame()
		{
			mPagePanel.Dock = DockStyle.Fill;
			Controls.Add(mPagePanel);
		}

		/// <summary>
		/// The first page; GoHome shows it.
		/// </summary>
		public Page HomePage
		{
			get { return mHomePage; }
			set { mHomePage = value; }
		}

		public Page CurrentPage
		{
			get { return mCurrentPage; }
		}

		public void Go(Type pageType)
		{
			Go(GetPage(pageType));
		}

		/// <summary>
		/// Shows <paramref name="page"/> and keeps the page left on the back stack.
		/// </summary>
		public void Go(Page page)
		{
			if (mCurrentPage != null)
			{
				mBackStack.Push(new NavigationContext(mCurrentPage));
			}
			Show(page);
		}

		public void GoBack()
		{
			GoBack(1);
		}

		/// <summary>
		/// Goes back <paramref name="count"/> pages, or as far as the back stack reaches. With an
		/// empty stack the current page stays.
		/// </summary>
		public void GoBack(int count)
		{
			NavigationContext context = null;
			while (count > 0 && mBackStack.Count > 0)
			{
				context = (NavigationContext)mBackStack.Pop();
				count--;
			}
			if (context != null)
			{
				Show(context.Page);
			}
		}

		/// <summary>
		/// Empties the back stack and shows the home page.
		/// </summary>
		public void GoHome()
		{
			mBackStack.Clear();
			Show(mHomePage);
		}

		internal Page GetPage(Type pageType)
		{
			foreach (Control control in mPagePanel.Controls)
			{
				if (control.GetType() == pageType)
				{
					return (Page)control;
				}
			}
			return (Page)Activator.CreateInstance(pageType);
		}

		private void Show(Page page)
		{
			if (mCurrentPage != null)
			{
				mCurrentPage.OnPageLeave(new PageEventArgs());
				mCurrentPage.Visible = false;
			}
			mCurrentPage = page;
			// A null home page leaves the frame empty.
			if (page == null)
			{
				return;
			}
			if (!mPagePanel.Controls.Contains(page))
			{
				page.Dock = DockStyle.Fill;
				mPagePanel.Controls.Add(page);
			}
			page.Visible = true;
			page.BringToFront();
			page.OnPageEnter(new PageEventArgs());
			if (Navigate != null)
			{
				Navigate(this, new NavigateEventArgs());
			}
		}
	}
}
