/*
 * Starts the stub server for each test and checks, through the client, several things: streams,
 * lists and single calls return the records starting with "b" in their stored order; breaking out
 * of a stream ends its call; and a cancelled token fails a stream with Cancelled.
 */
using BuildingBlocks.CommonLinq.Contracts;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace BuildingBlocks.CommonLinq.GrpcClient.Tests;

public class ClientTests : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the OS pick a free port. The 99,999 trailing "x" entries make an unfiltered
    /// query yield 100,002 records, far more than a caller reads before breaking.
    /// </summary>
    readonly WebApplication server =
        Program.Build(["--urls", "http://127.0.0.1:0", "--records", "apple,banana,blueberry" + string.Concat(Enumerable.Repeat(",x", 99999))]);
    readonly CommonLinqQueryRequest request = new() { Where = "it.StartsWith(\"b\")" };
    ICommonLinqQueryGrpcClientService client = null!;

    public async Task InitializeAsync()
    {
        await server.StartAsync();
        // Urls is read only after StartAsync, when it holds the bound address.
        client = new GenericCommonLinqQueryGrpcClientService<StringValue>(GrpcChannel.ForAddress(server.Urls.First()));
    }

    public Task DisposeAsync() => server.DisposeAsync().AsTask();

    static string Value(Any any) => any.Unpack<StringValue>().Value;

    [Fact]
    public async Task StreamsGiveSelectedRecordsInOrder()
    {
        var wrapped = new List<string>();
        await foreach (var record in client.GetStreamWrappedAnyAsync(request)) wrapped.Add(Value(record.Item));
        var bare = new List<string>();
        await foreach (var record in client.GetStreamAnyAsync(request)) bare.Add(Value(record));
        Assert.Equal(["banana", "blueberry"], wrapped);
        Assert.Equal(["banana", "blueberry"], bare);
    }

    [Fact]
    public async Task ListsGiveAllSelectedAndSinglesTheFirst()
    {
        Assert.Equal(["banana", "blueberry"], (await client.GetWrappedAnyListAsync(request)).Items.Select(w => Value(w.Item)));
        Assert.Equal(["banana", "blueberry"], (await client.GetAnyListAsync(request)).Items.Select(Value));
        Assert.Equal("banana", Value((await client.GetWrappedAnyAsync(request)).Item.Item));
        Assert.Equal("banana", Value((await client.GetAnyAsync(request)).Item));
    }

    [Fact]
    public async Task LeavingStreamsEarlyEndsTheirCalls()
    {
        // An empty Where selects every record, and the break disposes the enumerator after one
        // item.
        await foreach (var _ in client.GetStreamWrappedAnyAsync(new())) break;
        await foreach (var _ in client.GetStreamAnyAsync(new())) break;
        // WaitAsync throws TimeoutException after five seconds, so a call the break left open
        // would fail the test.
        await server.StopAsync().WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task CancelledTokenEndsTheStream()
    {
        var error = await Assert.ThrowsAsync<RpcException>(async () =>
        {
            // The token is already cancelled before the first read.
            await foreach (var _ in client.GetStreamWrappedAnyAsync(request).WithCancellation(new CancellationToken(true))) { }
        });
        Assert.Equal(StatusCode.Cancelled, error.StatusCode);
    }
}
