/*
 * Runs a web command inside a phone WebBrowser control by evaluating JavaScript through
 * InvokeScript. ExecuteCommand parses the parameters and falls back to a query for the first
 * WebBrowser. CallExecuteMessage then injects the agent, waits for the target element and
 * evaluates executeMessage, and the result string becomes the response. All browser access goes
 * through ExecuteOnUI, which marshals work to the dispatcher and blocks a worker thread until it
 * finishes. The last message is kept in a field so that exception reporting can pass it on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Telerik.MobileTesting.Communication;
using Telerik.MobileTesting.Communication.Messages;
using Telerik.MobileTesting.Extension.CommandParameters;

namespace Telerik.MobileTesting.Extension.CommandHandlers
{
    /// <summary>
    /// Exposes manipulation with HTML elements to the controller.
    /// This assumes that the Host is actually using a WebBrowser element so
    /// that we can inject our JavaScript agent and use it as an RPC
    /// callback layer.
    /// </summary>
    public class AutomateWebHandler : ICommandHandler
    {
        /// <summary>
        /// Overwritten by each ExecuteCommand call and read by HandleException, so exceptions are
        /// reported against the most recent message.
        /// </summary>
        CommandMessage _message = null;

        /// <summary>
        /// The web command boils down to just a message to evaluate some
        /// JavaScript in the web browser document that is executing.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public Task<ResponseMessage> ExecuteCommand(CommandMessage message)
        {
            _message = message;

            AutomateWebParameters webCommandParameters;

            try
            {
                // Any exception thrown before the continuation is attached lands in the catch
                // below and becomes the "improperly formed" failure. That includes bad JSON, a
                // JSON null, and errors from the synchronous waits inside CallExecuteMessage.
                webCommandParameters = Newtonsoft.Json.JsonConvert.DeserializeObject<AutomateWebParameters>(message.Parameters.ToString());
                var webBrowserElement =
                new Telerik.MobileTesting.Extension.Querying.Query()
                {
                    Class = typeof(Microsoft.Phone.Controls.WebBrowser).FullName
                };

                // A chain of exactly one query is kept as the browser locator. A missing chain, or
                // one with two or more steps, is replaced by a single query matching the
                // WebBrowser class.
                if (webCommandParameters.query == null || webCommandParameters.query.Queries.Count() != 1)
                {
                    webCommandParameters.query = new Telerik.MobileTesting.Extension.Querying.QueryChain(webBrowserElement);
                }

                return CallExecuteMessage(webCommandParameters).ContinueWith(task =>
                    {
                        try
                        {
                            // A false Success from CallExecuteMessage carries an error text such
                            // as "Element not found.", which becomes the failure message.
                            if (task.Result.Success)
                            {
                                // The agent returns JSON text, which is parsed into a generic
                                // object and handed dynamically to the response factory.
                                dynamic target = Newtonsoft.Json.JsonConvert.DeserializeObject<object>(task.Result.Result);
                                ResponseMessage response = message.CreateResponseFromWebCommand(target);
                                return response;
                            }
                            else
                            {
                                return message.CreateFailureResponse(task.Result.Result);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reporting suspends the connection and relaunches the execution
                            // agent, and the task then completes with a null response.
                            HandleException(ex);
                            return null;
                        }
                    });
            }
            catch
            {
                // A completed task is returned, so callers get a Task in both the success and
                // failure paths.
                TaskCompletionSource<ResponseMessage> fail = new TaskCompletionSource<ResponseMessage>();
                fail.SetResult(message.CreateFailureResponse("automateWeb command was improperly formed."));
                return fail.Task;
            }
        }

        private void HandleException(Exception ex)
        {
            ExceptionHandler.Instance.HandleException(ex, _message);
        }

        /// <summary>
        /// Injects the JavaScript agent into the web browser unless it is already defined.
        /// </summary>
        /// <param name="webCommandParameters"></param>
        /// <returns></returns>
        private Task<bool> InjectAgent(AutomateWebParameters webCommandParameters)
        {
            // Polling runs on a pool thread so that Sleep never stalls the dispatcher; each check
            // is marshalled to the UI separately.
            return Task.Factory.StartNew<bool>(() =>
            {
                bool result = false;
                // Captured by the lambda across iterations, so the agent script is evaluated at
                // most once per call. Later iterations only re-check whether the agent is defined.
                bool injected = false;

                DateTime start = DateTime.UtcNow;

                while (DateTime.UtcNow - start < TimeSpan.FromSeconds(5.0))
                {
                    // If the UI lambda throws, ExecuteOnUI reports it and yields false, and
                    // polling continues.
                    result = ExecuteOnUI<bool>(() =>
                    {
                        Microsoft.Phone.Controls.WebBrowser webBrowser = webCommandParameters.query.Run() as Microsoft.Phone.Controls.WebBrowser;
                        if (webBrowser != null)
                        {
                            // Prefixing '' forces a string result so the as-cast succeeds; the
                            // agent counts as present when its typeof is "object".
                            string agentType = webBrowser.InvokeScript("eval", new string[] { "''+typeof(app_telerik_testing_js_agent)" }) as string;
                            if (!string.IsNullOrWhiteSpace(agentType) && agentType.Equals("object", StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                            else if (!injected)
                            {
                                var agent = Telerik.MobileTesting.Extension.Resources.TelerikTestingWP8Agent;
                                webBrowser.InvokeScript("eval", new string[] { agent });
                                injected = true;
                            }
                        }

                        return false;

                    }).Result;

                    if (result == true)
                    {
                        break;
                    }

                    // Checks every 500 ms within a 5-second window, which gives roughly ten
                    // attempts before giving up with false.
                    System.Threading.Thread.Sleep(500);
                }

                return result;
            });
        }

        /// <summary>
        /// Checks if the given HTML element exists in the dom represented by the web browser.
        /// </summary>
        /// <param name="webCommandParameters"></param>
        /// <returns></returns>
        private Task<bool> FoundElement(AutomateWebParameters webCommandParameters)
        {
            return Task.Factory.StartNew<bool>(() =>
            {
                // A command without params.query targets no element, so the existence check passes
                // immediately.
                if (string.IsNullOrWhiteSpace(webCommandParameters.WebCommandQuery))
                {
                    return true;
                }

                bool result = false;

                DateTime start = DateTime.UtcNow;

                while (DateTime.UtcNow - start < TimeSpan.FromSeconds(5.0))
                {
                    result = ExecuteOnUI<bool>(() =>
                    {
                        Microsoft.Phone.Controls.WebBrowser webBrowser = webCommandParameters.query.Run() as Microsoft.Phone.Controls.WebBrowser;
                        if (webBrowser != null)
                        {
                            // The query text is spliced in literally as the JavaScript argument.
                            // Anything other than "true" or "false" makes bool.Parse throw, which
                            // ExecuteOnUI catches, turning that attempt into false.
                            string elementExists = webBrowser.InvokeScript("eval", new string[] { "''+app_telerik_testing_js_agent.elementExists(" + webCommandParameters.WebCommandQuery + ")" }) as string;
                            return !string.IsNullOrWhiteSpace(elementExists) && bool.Parse(elementExists);
                        }

                        return false;

                    }).Result;

                    if (result == true)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(500);
                }

                return result;
            });
        }

        /// <summary>
        /// Executes the given command on the HTML element.
        /// </summary>
        /// <param name="webCommandParameters"></param>
        private Task<ExecuteCommandResult> CallExecuteMessage(AutomateWebParameters webCommandParameters)
        {
            /// We need the agent injected and before anything else
            var agentInjected = InjectAgent(webCommandParameters).Result;
            // This blocks the calling thread for up to 5 seconds for injection and 5 more for the
            // element; without the agent nothing can be found.
            if (!agentInjected || !FoundElement(webCommandParameters).Result)
            {
                // The agent must exist before the element check runs, because that check calls the
                // agent.
                return Task.FromResult<ExecuteCommandResult>(
                    new ExecuteCommandResult()
                    {
                        Success = false,
                        Result = "Element not found."
                    });
            }

            return ExecuteOnUI<ExecuteCommandResult>(() =>
            {
                Microsoft.Phone.Controls.WebBrowser webBrowser = webCommandParameters.query.Run() as Microsoft.Phone.Controls.WebBrowser;
                if (webBrowser != null)
                {
                    // The command name goes out as cmd and the dynamic Parameters under "params",
                    // with null params omitted.
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(webCommandParameters.webCommand);
                    object result = webBrowser.InvokeScript("eval", new string[] { "app_telerik_testing_js_agent.executeMessage(" + json + ")" });
                    // Success is true whenever the browser was found. If the script returns
                    // something other than a string, Result is null.
                    return new ExecuteCommandResult() { Result = (result as string), Success = true };
                }

                return new ExecuteCommandResult() { Success = false, Result = "WebBrowser element not found." };
            });
        }

        /// <summary>
        /// Queues func on the dispatcher and blocks a pool thread until it has run. If func throws,
        /// the exception is reported and default(T) is returned: false for bool, null for reference
        /// types.
        /// </summary>
        private Task<T> ExecuteOnUI<T>(Func<T> func)
        {
            return Task.Factory.StartNew<T>(() =>
            {
                T result = default(T);
                // Set in finally, so WaitOne below returns even when func throws.
                System.Threading.EventWaitHandle wait = new System.Threading.AutoResetEvent(false);

                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }
                    finally
                    {
                        wait.Set();
                    }
                });

                wait.WaitOne();
                wait.Dispose();

                return result;
            });
        }
    }
}
