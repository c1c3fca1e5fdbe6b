/*
 * Streams records matching the predicate in the second argument from the server at the first,
 * printing each unpacked string.
 */
#:project ../src/BuildingBlocks.CommonLinq.GrpcClient.csproj
using BuildingBlocks.CommonLinq.Contracts;
using BuildingBlocks.CommonLinq.GrpcClient;
using Google.Protobuf.WellKnownTypes;
using Grpc.Net.Client;

var client = new GenericCommonLinqQueryGrpcClientService<StringValue>(GrpcChannel.ForAddress(args[0]));
await foreach (var record in client.GetStreamWrappedAnyAsync(new CommonLinqQueryRequest { Where = args[1] }))
    Console.WriteLine(record.Item.Unpack<StringValue>().Value);
