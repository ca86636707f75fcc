#!/usr/bin/env python3
"""Stand-in for the media player (the host program the app drives), which cannot run here.

Started like the player executable: `player.py FILE [--port N]`. It serves the player's
web-interface pages on 127.0.0.1: variables.html (file, state, position and duration in
milliseconds and as clock strings) and command.html (wm_command=887 play, 888 pause, 889
play/pause, wm_command=-1 with position=hh:mm:ss[.fff] seeks, wm_command=816 exits). The
duration is the file's real one from ffprobe; the position advances while playing. Without
--port it reads WebServerPort from the [Settings] section of the ini beside itself (player.ini
or mpc-hc.ini), as the app does. When the port is already served, it hands the file to that
running stand-in (browser.html?path=) and exits, as the single-instance player does.
"""
import configparser, os, subprocess, sys, threading, time, urllib.parse, urllib.request
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

lock = threading.Lock()
player = {"path": "", "duration": 0.0, "position": 0.0, "since": None}


def open_file(path):
    out = subprocess.run(["ffprobe", "-v", "error", "-show_entries", "format=duration", "-of", "csv=p=0", path],
                         capture_output=True, text=True).stdout.strip()
    with lock:
        player.update(path=path, duration=float(out or 0), position=0.0, since=time.monotonic())


def position():
    """Seconds played, never past the end; playing means `since` holds when play last started."""
    p = player["position"] + (time.monotonic() - player["since"] if player["since"] is not None else 0)
    return min(p, player["duration"])


def clock(seconds):
    s = int(seconds)
    return f"{s // 3600:02d}:{s // 60 % 60:02d}:{s % 60:02d}"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        query = urllib.parse.parse_qs(url.query)
        with lock:
            if url.path == "/variables.html":
                pos, dur = position(), player["duration"]
                playing = player["since"] is not None
                fields = {"file": os.path.basename(player["path"]), "filepath": player["path"],
                          "state": "2" if playing else "1", "statestring": "Playing" if playing else "Paused",
                          "position": str(int(pos * 1000)), "positionstring": clock(pos),
                          "duration": str(int(dur * 1000)), "durationstring": clock(dur)}
                body = "<html><body>" + "".join(f'<p id="{k}">{v}</p>' for k, v in fields.items()) + "</body></html>"
            elif url.path == "/command.html":
                command = query.get("wm_command", [""])[0]
                playing = player["since"] is not None
                if command in ("887", "889") and not playing:
                    player["since"] = time.monotonic()
                elif command in ("888", "889") and playing:
                    player["position"], player["since"] = position(), None
                elif command == "-1" and "position" in query:
                    h, m, s = query["position"][0].split(":")
                    player["position"] = min(int(h) * 3600 + int(m) * 60 + float(s), player["duration"])
                    if player["since"] is not None:
                        player["since"] = time.monotonic()
                body = "OK"
            elif url.path == "/browser.html" and "path" in query:
                body = None
            else:
                self.send_error(404)
                return
        if body is None:
            open_file(query["path"][0])
            body = "OK"
        data = body.encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)
        if url.path == "/command.html" and query.get("wm_command") == ["816"]:
            threading.Thread(target=self.server.shutdown).start()

    def log_message(self, *args):
        pass


def ini_port():
    here = os.path.dirname(os.path.abspath(__file__))
    for name in (os.path.splitext(os.path.basename(__file__))[0] + ".ini", "mpc-hc.ini"):
        ini = configparser.ConfigParser()
        if ini.read(os.path.join(here, name)) and ini.has_option("Settings", "WebServerPort"):
            return ini.getint("Settings", "WebServerPort")
    sys.exit("no --port and no WebServerPort in an ini beside the stand-in")


def main():
    args = sys.argv[1:]
    port = int(args[args.index("--port") + 1]) if "--port" in args else ini_port()
    files = [a for i, a in enumerate(args) if a != "--port" and (i == 0 or args[i - 1] != "--port")]
    path = os.path.abspath(files[0]) if files else ""
    try:
        server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    except OSError:
        urllib.request.urlopen(f"http://127.0.0.1:{port}/browser.html?path=" + urllib.parse.quote(path)).read()
        return
    if path:
        open_file(path)
    server.serve_forever()


if __name__ == "__main__":
    main()
