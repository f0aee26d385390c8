/*
 * Lets the ticketing API interface be called over HTTP through Refit without a hand-written
 * client. A marker attribute and a static holder class keep the client class from being removed
 * when the assembly is trimmed. A module initializer with an empty body anchors that dependency.
 * The nested client forwards each interface call to Refit's request builder. The builder returns a
 * delegate for the named method, and the client invokes it with its HttpClient and the boxed
 * arguments, then casts the result back to the interface's return type.
 */
#pragma warning disable
namespace JalraRia
{
    /// <summary>
    /// Because the class is file-scoped, the [Preserve] placed on the types below resolves to this
    /// class and no other file can see it; the usage list lets it mark types and most member kinds.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.AttributeUsage(
        global::System.AttributeTargets.Class
            | global::System.AttributeTargets.Struct
            | global::System.AttributeTargets.Enum
            | global::System.AttributeTargets.Constructor
            | global::System.AttributeTargets.Method
            | global::System.AttributeTargets.Property
            | global::System.AttributeTargets.Field
            | global::System.AttributeTargets.Event
            | global::System.AttributeTargets.Interface
            | global::System.AttributeTargets.Delegate
    )]
    sealed file class PreserveAttribute : global::System.Attribute
    {
        //
        // Summary:
        //     Flags the type, or member, as needing to be preserved during assembly trimming.
        public PreserveAttribute()
            : base()
        {
        }

        //
        // Summary:
        //     All members in the type as preserved when the containing assembly is trimmed.
        public bool AllMembers;
        //
        // Summary:
        //     Indicates the following member, or type, needs to be preserved, when conditional
        //     is set to True.
        public bool Conditional;
    }
}

namespace Refit.Implementation
{
    //
    // Summary:
    //     Portions of Refit are injected into an assembly consuming Refit.
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::JalraRia.Preserve]
    [global::System.Reflection.Obfuscation(Exclude = true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    file static class Generated
    {
        /// <summary>
        /// The runtime runs a module initializer once, when the module loads; the body is empty, so
        /// its only role is to root the DynamicDependency, which keeps every member of Generated,
        /// including the nested client, through trimming.
        /// </summary>
        [global::System.Runtime.CompilerServices.ModuleInitializer]
        [global::System.Diagnostics.CodeAnalysis.DynamicDependency(
            global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All,
            typeof(global::Refit.Implementation.Generated)
        )]
        public static void Initialize() { }

        /// <summary>
        /// Implements ITicketingApi by delegation: every method boxes its arguments, asks the
        /// request builder for a delegate matching the method's name and parameter types, and
        /// awaits what that delegate returns.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::JalraRia.Preserve]
        [global::System.Reflection.Obfuscation(Exclude = true)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
        private class DordeTroExternalServicesITicketingApi
            : global::DordeTro.External.Services.ITicketingApi
        {
            /// <summary>
            /// Produces the per-call delegates; it is set once in the constructor and shared by all
            /// four methods.
            /// </summary>
            readonly global::Refit.IRequestBuilder requestBuilder;

            /// <summary>
            /// Passed as the first argument to every delegate, so all requests go through this one
            /// HttpClient instance.
            /// </summary>
            public global::System.Net.Http.HttpClient Client { get; }

            /// <summary>
            /// Both values are stored without checks; a null only shows up on the first API call.
            /// </summary>
            public DordeTroExternalServicesITicketingApi(
                global::System.Net.Http.HttpClient client,
                global::Refit.IRequestBuilder requestBuilder
            )
            {
                Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<
                global::Refit.ApiResponse<global::DordeTro.External.DTOs.TicketDto>
            > GetTicketWithEncodedIdAsync(string id)
            {
                // Arguments are boxed in declared parameter order, which must line up with the
                // type array passed next.
                object[] ______arguments = new object[] { id };
                // The name plus the parameter type list identifies which interface method to build
                // a request for; null stands for no generic type arguments.
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetTicketWithEncodedIdAsync",
                    ______typeParameters,
                    null
                );
                // The delegate returns object, so the cast must match the interface's return type
                // exactly or an InvalidCastException is thrown; ConfigureAwait(false) resumes
                // without the captured context.
                return await ((global::System.Threading.Tasks.Task<
                    global::Refit.ApiResponse<global::DordeTro.External.DTOs.TicketDto>
                >)(______func(Client, ______arguments))).ConfigureAwait(false);
            }
            /// <summary>
            /// Static so the array is built once per type instead of on every call.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters = new global::System.Type[]
            {
                typeof(string),
            };

            /// <inheritdoc />
            public async global::System.Threading.Tasks.Task<
                global::Refit.ApiResponse<global::DordeTro.External.DTOs.TicketDto>
            > GetTicketWithDecodedIdAsync(int decodedId)
            {
                // The int parameter is boxed into the object array here.
                object[] ______arguments = new object[] { decodedId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetTicketWithDecodedIdAsync",
                    ______typeParameters0,
                    null
                );
                return await ((global::System.Threading.Tasks.Task<
                    global::Refit.ApiResponse<global::DordeTro.External.DTOs.TicketDto>
                >)(______func(Client, ______arguments))).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters0 = new global::System.Type[]
            {
                typeof(int),
            };

            /// <summary>
            /// Explicit interface implementation with the same body: calls through an ITicketingApi
            /// reference land here, while calls on the class type use the public method above.
            /// </summary>
            async global::System.Threading.Tasks.Task<
                global::Refit.ApiResponse<global::DordeTro.External.DTOs.TicketDto>
            > global::DordeTro.External.Services.ITicketingApi.GetTicketWithEncodedIdAsync(
                string id
            )
            {
                object[] ______arguments = new object[] { id };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetTicketWithEncodedIdAsync",
                    ______typeParameters1,
                    null
                );
                return await ((global::System.Threading.Tasks.Task<
                    global::Refit.ApiResponse<global::DordeTro.External.DTOs.TicketDto>
                >)(______func(Client, ______arguments))).ConfigureAwait(false);
            }
            /// <summary>
            /// Each method has its own array, although this one holds the same single string type
            /// as the first.
            /// </summary>
            static readonly global::System.Type[] ______typeParameters1 = new global::System.Type[]
            {
                typeof(string),
            };

            async global::System.Threading.Tasks.Task<
                global::Refit.ApiResponse<global::DordeTro.External.DTOs.TicketDto>
            > global::DordeTro.External.Services.ITicketingApi.GetTicketWithDecodedIdAsync(
                int decodedId
            )
            {
                object[] ______arguments = new object[] { decodedId };
                var ______func = requestBuilder.BuildRestResultFuncForMethod(
                    "GetTicketWithDecodedIdAsync",
                    ______typeParameters2,
                    null
                );
                return await ((global::System.Threading.Tasks.Task<
                    global::Refit.ApiResponse<global::DordeTro.External.DTOs.TicketDto>
                >)(______func(Client, ______arguments))).ConfigureAwait(false);
            }
            static readonly global::System.Type[] ______typeParameters2 = new global::System.Type[]
            {
                typeof(int),
            };
        }
    }
}
#pragma warning restore
