# Stand-in for the MMS gateway: takes the form that SendMms posts to /mms.aspx on 127.0.0.1 at
# the port given as argument, unpacks the archive in its content field and answers one line.
import base64
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs


def answer(body):
    form = {k: v[0] for k, v in parse_qs(body.decode("utf-8"), keep_blank_values=True).items()}
    if form.get("action") != "send":
        return "error: action is not send"
    if not form.get("mobile"):
        return "error: mobile is empty"
    try:
        archive = base64.b64decode(form.get("content", ""), validate=True)
    except ValueError:
        return "error: content is not Base64"
    entries, pos = [], 0
    while pos < len(archive):  # name, zero byte, 4-byte little-endian length, bytes
        end = archive.find(b"\0", pos)
        size = int.from_bytes(archive[end + 1:end + 5], "little")
        if end < 0 or end + 5 + size > len(archive):
            return "error: content does not decode into whole entries"
        entries.append("%s:%d" % (archive[pos:end].decode("ascii", "replace"), size))
        pos = end + 5 + size
    return "ok mobile=%s subject=%s elements=%d %s" % (
        form["mobile"], form.get("subject", ""), len(entries), " ".join(entries))


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != "/mms.aspx":
            return self.send_error(404)
        line = answer(self.rfile.read(int(self.headers["Content-Length"])))
        print(line, flush=True)
        self.send_response(200)
        self.end_headers()
        self.wfile.write(line.encode("utf-8"))


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
