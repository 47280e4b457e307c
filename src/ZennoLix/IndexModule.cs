/*
 * Serves a Nancy module: GET "/" renders the index view, and POST "/rrdLine" binds the form to
 * actionList, then either lists report action rows as JSON or runs one action through
 * cReportAction and returns its cResult as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nancy;
using Nancy.ModelBinding;
using Nancy.Responses;
using Selroro.Common;

namespace ZennoLix
{
    public class IndexModule : NancyModule
    {
        public IndexModule()
        {
            Get["/"] = parameters => View["index"];

            // Warehouse View
            Post["/rrdLine"] = d =>
            {
                actionList actionListRow = this.Bind();
                // An ID of zero or less means no action was chosen, so the request is rebound as
                // SelroroId and strVal picks the operation.
                if (actionListRow.ID <= 0)
                {
                    SelroroId warehouseForm = this.Bind();
                    switch (warehouseForm.strVal)
                    {
                        case "Details":
                            if (!String.IsNullOrEmpty(warehouseForm.IDs))
                            {
                                // Parsing is lazy and runs inside the loop; "4,9" yields 4 and 9,
                                // while "4,,9" throws FormatException.
                                IEnumerable<int> ids = warehouseForm.IDs.Split(',').Select(int.Parse);
                                Response R = new Response();
                                foreach (int ID in ids)
                                {
                                    cReportAction LA = new cReportAction();
                                    actionList row = LA.getActionListRow(ID);
                                    // A missing row or a row with a non-positive ID is skipped, so
                                    // the reply can hold fewer rows than IDs sent.
                                    if ((row != null && row.ID > 0))
                                    {
                                        List<parameterList> actionParameters = LA.getActionParametersRows().Where(p => p != null && p.actionID.Equals(actionListRow.ID)).ToList();
                                        List<MultiDbAuthentication> actionAuthenticationRows = LA.getMultiDbAuthenticationRows().Where(m => m != null && m.actionID.Equals(actionListRow.ID)).ToList();
                                        R.ResponseRows.Add(new ResponseRow(row.ID, row.controlDisplayName, row.controlFileName));
                                    }
                                }
                                return Response.AsJson(R);
                            }
                            // No IDs, or any strVal other than "Details", answers with an empty
                            // JSON string.
                            return Response.AsJson("");
                        default:
                            return Response.AsJson("");
                    }
                }
                else
                {
                    cReportAction LA = new cReportAction();
                    actionList row = LA.getActionListRow(actionListRow.ID);
                    if (row.controlFileName == "salesReport.rpt")
                    {
                        SalesReportData salesReportData = this.Bind();
                        cResult result = LA.ExecuteAction(actionListRow.ID);
                        return Response.AsJson(result);
                    }
                    else
                    {
                        SelroroId warehouseForm = this.Bind();
                        List<cProcessedParameter> parameters = new List<cProcessedParameter>();
                        if (!String.IsNullOrEmpty(warehouseForm.IDs))
                        {
                            // Entries split on "|||||", each into a numeric id and a value on
                            // "*|*|*": "3*|*|*abc|||||7*|*|*x" gives (3,"abc") and (7,"x"); an
                            // entry without the inner separator throws IndexOutOfRangeException.
                            foreach (string param in warehouseForm.IDs.Split(new string[] { "|||||" }, StringSplitOptions.None))
                            {
                                parameters.Add(new cProcessedParameter(Convert.ToInt32(param.Split(new string[] { "*|*|*" }, StringSplitOptions.None)[0]), param.Split(new string[] { "*|*|*" }, StringSplitOptions.None)[1]));
                            }
                        }
                        cResult result = LA.ExecuteAction(actionListRow.ID, false, parameters.ToArray());
                        return Response.AsJson(result);
                    }
                }
            };
        }
    }
}
