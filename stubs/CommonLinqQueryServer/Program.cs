// Stand-in for the CommonLinq query server, which can't be had here: it serves the strings of its
// records setting, each packed as a StringValue, picked by the request's Dynamic LINQ predicate.
using System.Linq.Dynamic.Core;
using BuildingBlocks.CommonLinq.Contracts;
using BuildingBlocks.CommonLinq.GrpcServer;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Microsoft.AspNetCore.Server.Kestrel.Core;

Build(args).Run();

public partial class Program
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.ConfigureKestrel(kestrel =>
            kestrel.ConfigureEndpointDefaults(endpoint => endpoint.Protocols = HttpProtocols.Http2));
        builder.Services.AddGrpc();
        var app = builder.Build();
        app.MapGrpcService<QueryService>();
        return app;
    }
}

class QueryService(IConfiguration configuration) : CommonLinqQueryService.CommonLinqQueryServiceBase
{
    IEnumerable<Any> Select(CommonLinqQueryRequest request)
    {
        var records = configuration["records"]!.Split(',').AsQueryable();
        if (request.Where != "") records = records.Where(request.Where);
        return records.AsEnumerable().Select(record => Any.Pack(new StringValue { Value = record }));
    }

    IEnumerable<CommonLinqWrappedAny> SelectWrapped(CommonLinqQueryRequest request) =>
        Select(request).Select(item => new CommonLinqWrappedAny { Item = item });

    public override async Task GetStreamWrappedAny(CommonLinqQueryRequest request,
        IServerStreamWriter<CommonLinqWrappedAny> responseStream, ServerCallContext context)
    {
        foreach (var item in SelectWrapped(request)) await responseStream.WriteAsync(item);
    }

    public override Task<CommonLinqWrappedAnyListResMessage> GetWrappedAnyList(CommonLinqQueryRequest request,
        ServerCallContext context) => Task.FromResult(new CommonLinqWrappedAnyListResMessage { Items = { SelectWrapped(request) } });

    public override Task<CommonLinqWrappedAnyResMessage> GetWrappedAny(CommonLinqQueryRequest request,
        ServerCallContext context) => Task.FromResult(new CommonLinqWrappedAnyResMessage { Item = SelectWrapped(request).FirstOrDefault() });

    public override async Task GetStreamAny(CommonLinqQueryRequest request, IServerStreamWriter<Any> responseStream,
        ServerCallContext context)
    {
        foreach (var item in Select(request)) await responseStream.WriteAsync(item);
    }

    public override Task<CommonLinqAnyListResMessage> GetAnyList(CommonLinqQueryRequest request,
        ServerCallContext context) => Task.FromResult(new CommonLinqAnyListResMessage { Items = { Select(request) } });

    public override Task<CommonLinqAnyResMessage> GetAny(CommonLinqQueryRequest request, ServerCallContext context) =>
        Task.FromResult(new CommonLinqAnyResMessage { Item = Select(request).FirstOrDefault() });
}
