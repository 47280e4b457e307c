/*
 * Reads actions.xml from the application's base directory once, in the constructor, into arrays of
 * action, parameter and database credential rows, and runs one action on request. ExecuteAction
 * finds the action by ID and chooses the saved parameter values or lays the given ones over them.
 * Then, for each of print, email and save that the action configures, in that order, it loads the
 * report and passes it to that output. The first failure stops the run and returns its message;
 * outputs that already ran stay done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using CrystalDecisions.CrystalReports.Engine;
using ZennoLix;

namespace Selroro.Common
{
    /// <summary>
    /// The actions of actions.xml in the application's folder, and running one of them.
    /// </summary>
    public class cReportAction
    {
        /// <summary>
        /// Shared signature of the print, email and save functions so they can be queued; false
        /// means failure, with the reason left in errorMessage.
        /// </summary>
        private delegate bool reportOutput(ReportDocument crReport, actionList[] ActiveActionList, int iRecordNumber, ref string errorMessage);

        private actionList[] actionListRows;
        private parameterList[] parameterListRows;
        private MultiDbAuthentication[] multiDbAuthenticationRows;

        public cReportAction()
        {
            XElement actions = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "actions.xml"));
            actionListRows = readRows<actionList>(actions);
            parameterListRows = readRows<parameterList>(actions);
            multiDbAuthenticationRows = readRows<MultiDbAuthentication>(actions);
        }

        private static T[] readRows<T>(XElement actions)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            // Only child elements named exactly after the type, such as parameterList, are read,
            // each on its own; with none, the result is an empty array.
            return actions.Elements(typeof(T).Name).Select(row => (T)serializer.Deserialize(row.CreateReader())).ToArray();
        }

        public actionList getActionListRow(int ID)
        {
            return actionListRows.FirstOrDefault(a => a.ID == ID);
        }

        public parameterList[] getActionParametersRows()
        {
            return parameterListRows;
        }

        public MultiDbAuthentication[] getMultiDbAuthenticationRows()
        {
            return multiDbAuthenticationRows;
        }

        /// <summary>
        /// Prints, emails and saves the action's report, as the action says; with useSavedParameters false
        /// the given values replace the saved ones for this run.
        /// </summary>
        public cResult ExecuteAction(int actionID, bool useSavedParameters = true, params cProcessedParameter[] processedParameters)
        {
            cResult result = new cResult();
            // The index, not the row, is kept because getCrystalReport and the outputs take the
            // whole array plus a position; -1 ends the call.
            int iRecordNumber = Array.FindIndex(actionListRows, a => a.ID == actionID);
            if (iRecordNumber < 0)
            {
                result.ErrorMessage = "Action " + actionID + " was not found.";
                return result;
            }

            parameterList[] activeParameters = parameterListRows;
            if (!useSavedParameters)
            {
                activeParameters = parameterListRows.Select(p =>
                {
                    // A parameter ID given twice takes the last value, and parameters not given
                    // keep the saved one. A new row is built, so a saved row 1 with Value "Saved"
                    // and a given (1, "Acme") yield Value "Acme" for this run only.
                    cProcessedParameter given = processedParameters.LastOrDefault(g => g.ParameterID == p.ID);
                    return given == null ? p : new parameterList { ID = p.ID, actionID = p.actionID, ParameterName = p.ParameterName, Value = given.Value };
                }).ToArray();
            }

            actionList action = actionListRows[iRecordNumber];
            List<reportOutput> outputs = new List<reportOutput>();
            if (action.PrintOptions != null)
            {
                outputs.Add(CrystalReportFunctions.printCrystalReport);
            }
            if (action.EmailOptions != null)
            {
                outputs.Add(CrystalReportFunctions.emailCrystalReport);
            }
            if (action.SaveOptions != null)
            {
                outputs.Add(CrystalReportFunctions.saveCrystalReport);
            }

            string errorMessage = null;
            foreach (reportOutput output in outputs)
            {
                bool success = false;
                // The report is loaded anew for each output, so print, email and save each start
                // from a fresh document.
                ReportDocument crReport = CrystalReportFunctions.getCrystalReport(actionListRows, activeParameters, multiDbAuthenticationRows, iRecordNumber, ref success, ref errorMessage);
                if (!success || !output(crReport, actionListRows, iRecordNumber, ref errorMessage))
                {
                    result.ErrorMessage = errorMessage;
                    return result;
                }
            }
            // An action with no print, email or save options runs nothing and still succeeds.
            result.Success = true;
            return result;
        }
    }
}
