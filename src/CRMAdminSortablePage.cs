/*
 * Admin-only page base that makes the page sortable before the normal load runs.
 */
using System;

namespace ZendeBex
{
    public class CRMAdminSortablePage : CRMAdminPage
    {
        protected override void OnLoad(EventArgs e)
        {
            CRMJSSortablePage.MakePageSortable(this);
            base.OnLoad(e);
        }
    }
}
