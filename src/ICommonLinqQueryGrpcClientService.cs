/*
 * Declares the client operations of the common LINQ query service in two parallel groups: one
 * returns CommonLinqWrappedAny messages and the other returns protobuf Any. Each group has a raw
 * server-streaming call, an IAsyncEnumerable adapter over that stream, a unary call returning a
 * list message and a unary call returning a single message. The raw calls accept optional metadata
 * headers, a deadline and a token, while the adapters take only a token.
 */
using BuildingBlocks.CommonLinq.Contracts;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace BuildingBlocks.CommonLinq.GrpcClient;

public interface ICommonLinqQueryGrpcClientService
{
    #region [ WrappedAny ]

    /// <summary>
    /// The caller owns the returned call, reads results from its ResponseStream and must dispose
    /// it.
    /// </summary>
    AsyncServerStreamingCall<CommonLinqWrappedAny> GetStreamWrappedAny(CommonLinqQueryRequest request,
        Metadata? headers = null,
        DateTime? deadline = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Wraps GetStreamWrappedAny and disposes the call itself when enumeration stops.
    /// </summary>
    IAsyncEnumerable<CommonLinqWrappedAny>
        GetStreamWrappedAnyAsync(CommonLinqQueryRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Awaiting the returned call gives every result in one response message rather than as a
    /// stream.
    /// </summary>
    AsyncUnaryCall<CommonLinqWrappedAnyListResMessage> GetWrappedAnyListAsync(
        CommonLinqQueryRequest request,
        Metadata? headers = null,
        DateTime? deadline = null,
        CancellationToken cancellationToken = default);

    AsyncUnaryCall<CommonLinqWrappedAnyResMessage> GetWrappedAnyAsync(
        CommonLinqQueryRequest request,
        Metadata? headers = null,
        DateTime? deadline = null,
        CancellationToken cancellationToken = default);

    #endregion

    #region [ Any ]

    /// <summary>
    /// A receiver must unpack each Any into its concrete message type, for example with Unpack or
    /// TryUnpack.
    /// </summary>
    AsyncServerStreamingCall<Any> GetStreamAny(CommonLinqQueryRequest request,
        Metadata? headers = null,
        DateTime? deadline = null,
        CancellationToken cancellationToken = default);

    IAsyncEnumerable<Any> GetStreamAnyAsync(CommonLinqQueryRequest request,
        CancellationToken cancellationToken = default);

    AsyncUnaryCall<CommonLinqAnyListResMessage> GetAnyListAsync(
        CommonLinqQueryRequest request,
        Metadata? headers = null,
        DateTime? deadline = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A null deadline leaves the call without any time limit.
    /// </summary>
    AsyncUnaryCall<CommonLinqAnyResMessage> GetAnyAsync(
        CommonLinqQueryRequest request,
        Metadata? headers = null,
        DateTime? deadline = null,
        CancellationToken cancellationToken = default);

    #endregion
}
