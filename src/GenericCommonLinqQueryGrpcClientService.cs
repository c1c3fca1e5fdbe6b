/*
 * Turns the service's server-streaming query calls into async sequences that callers can read with
 * await foreach. Each async method opens a streaming call through the inherited generated client,
 * then pulls one message at a time from its response stream and yields it. The call is disposed
 * when enumeration ends, fails or is abandoned. One cancellation token goes both to the call and
 * to each MoveNext, so cancelling stops the RPC and the loop together.
 */
using System.Runtime.CompilerServices;
using BuildingBlocks.CommonLinq.Contracts;
using static BuildingBlocks.CommonLinq.GrpcServer.CommonLinqQueryService;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace BuildingBlocks.CommonLinq.GrpcClient;

/// <summary>
/// The interface's other members, such as the raw streaming and unary calls, are not declared here,
/// so they come from the base client.
/// </summary>
public class GenericCommonLinqQueryGrpcClientService<TType>
    : CommonLinqQueryServiceClient, ICommonLinqQueryGrpcClientService
{
    public GenericCommonLinqQueryGrpcClientService(ChannelBase channel) : base(channel)
    {
    }

    public GenericCommonLinqQueryGrpcClientService(CallInvoker callInvoker) : base(callInvoker)
    {
    }

    protected GenericCommonLinqQueryGrpcClientService()
    {
    }

    protected GenericCommonLinqQueryGrpcClientService(ClientBase.ClientBaseConfiguration configuration)
        : base(configuration)
    {
    }

    /// <summary>
    /// EnumeratorCancellation lets a token supplied through WithCancellation on the returned
    /// sequence reach this method.
    /// </summary>
    public virtual async IAsyncEnumerable<CommonLinqWrappedAny> GetStreamWrappedAnyAsync(
        CommonLinqQueryRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Disposing the call at the end of the iterator cancels the RPC if the server is still
        // sending, for example when the consumer breaks out early.
        using var streamResponses =
            GetStreamWrappedAny(request, cancellationToken: cancellationToken);

        // MoveNext returns false once the server completes the stream; an RPC failure surfaces
        // here as an RpcException.
        while (await streamResponses.ResponseStream.MoveNext(cancellationToken).ConfigureAwait(false))
            // Yield tyhe current response(imply that enable await foreach by producer).
            yield return streamResponses.ResponseStream.Current;
    }

    /// <summary>
    /// Same loop as GetStreamWrappedAnyAsync, but it yields bare protobuf Any messages instead of
    /// the wrapped type.
    /// </summary>
    public virtual async IAsyncEnumerable<Any> GetStreamAnyAsync(CommonLinqQueryRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var streamResponses = GetStreamAny(request, cancellationToken: cancellationToken);
        while (await streamResponses.ResponseStream.MoveNext(cancellationToken).ConfigureAwait(false))
            // Yield tyhe current response(imply that enable await foreach by producer).
            yield return streamResponses.ResponseStream.Current;
    }
}
