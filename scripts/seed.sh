#!/usr/bin/env bash
# Seeds moto_server (AWS_ENDPOINT_URL, started by moto.sh when unset) with what the app reads from AWS:
# the AppSettingsOverride item for the app's Environment (DynamoDB) and the help PDFs, English and
# "es-" prefixed, in bucket garlerex-etag-public (S3). The PDFs are one-page placeholders made here.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
export AWS_ENDPOINT_URL=${AWS_ENDPOINT_URL:-$(bash "$root/scripts/moto.sh")}
export AWS_ACCESS_KEY_ID=${AWS_ACCESS_KEY_ID:-testing} AWS_SECRET_ACCESS_KEY=${AWS_SECRET_ACCESS_KEY:-testing}
export AWS_CA_BUNDLE=${AWS_CA_BUNDLE:-/usr/local/share/ca-certificates/hunttag-moto.crt}
python3 - "$root/001_GARLEREXHuntTag/src/appsettings.json" <<'PY'
import json, sys
import boto3
from botocore.config import Config

settings = json.load(open(sys.argv[1]))
environment, region, app = settings["Environment"], settings["AWS"]["Region"], settings["App"]

# The table's hash key is the Environment (S); the attributes are those App.UpdateOverrideSettings reads.
dynamo = boto3.client("dynamodb", region_name=region)
if "AppSettingsOverride" not in dynamo.list_tables()["TableNames"]:
    dynamo.create_table(TableName="AppSettingsOverride", BillingMode="PAY_PER_REQUEST",
                        KeySchema=[{"AttributeName": "Environment", "KeyType": "HASH"}],
                        AttributeDefinitions=[{"AttributeName": "Environment", "AttributeType": "S"}])
dynamo.put_item(TableName="AppSettingsOverride", Item={
    "Environment": {"S": environment},
    "LogLevel": {"S": app["LogLevel"]},
    "DatabaseLogLevel": {"S": app["DatabaseLogLevel"]},
    "APIAccessAllowed": {"BOOL": True},
    "AppLoginAllowed": {"BOOL": True},
    "APICallFrequencyMilliseconds": {"N": str(app["BackgroundRepeatMilliseconds"])}})

def pdf(text):
    """A one-page PDF showing one line of text."""
    text = text.replace("\\", "\\\\").replace("(", "\\(").replace(")", "\\)")
    stream = ("BT /F1 16 Tf 72 720 Td (%s) Tj ET" % text).encode()
    objects = [b"<< /Type /Catalog /Pages 2 0 R >>",
               b"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
               b"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
               b"<< /Length %d >>\nstream\n%s\nendstream" % (len(stream), stream),
               b"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"]
    out, offsets = b"%PDF-1.4\n", []
    for number, body in enumerate(objects, 1):
        offsets.append(len(out))
        out += b"%d 0 obj\n%s\nendobj\n" % (number, body)
    xref = len(out)
    out += b"xref\n0 %d\n0000000000 65535 f \n" % (len(objects) + 1)
    out += b"".join(b"%010d 00000 n \n" % offset for offset in offsets)
    out += b"trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n" % (len(objects) + 1, xref)
    return out

bucket = "garlerex-etag-public"
s3 = boto3.client("s3", region_name=region, config=Config(s3={"addressing_style": "path"}))
if bucket not in [b["Name"] for b in s3.list_buckets()["Buckets"]]:
    s3.create_bucket(Bucket=bucket, CreateBucketConfiguration={"LocationConstraint": region})
for key in ("GeneralHelpRemoteFile", "TaggingInstructionsHelpRemoteFile", "AppHelpRemoteFile"):
    name = app[key]
    title = name[:-len(".pdf")].replace("-", " ")
    s3.put_object(Bucket=bucket, Key=name, Body=pdf("HuntTag help (placeholder): " + title), ContentType="application/pdf")
    s3.put_object(Bucket=bucket, Key="es-" + name, Body=pdf("Ayuda de HuntTag (marcador): " + title), ContentType="application/pdf")
print("seeded AppSettingsOverride[%s] and s3://%s" % (environment, bucket))
PY
